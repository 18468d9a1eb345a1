using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace obvaRex
{
    public static class ExtensionMethods
    {
        private static RXClass proxyObjectRXType = RXObject.GetClass(typeof(ProxyObject));
        private static RXClass proxyEntityRXType = RXObject.GetClass(typeof(ProxyEntity));

        #region Database

        /// <summary>
        /// Retrun all valid objects id of the database.
        /// 
        /// This method directly scans the handle range of the database, starting at the block table handle,
        /// and collects every handle that resolves to an object id.
        /// </summary>
        /// <param name="db">the source database</param>
        /// <returns>the objects ids as collection</returns>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        public static ObjectId[] GetDBObjectIds(this Database db)
        {
            // An always-true filter returns every resolved id.
            return db.GetDBObjectIds((n) => { return true; });
        }

        /// <summary>
        /// Retrun all valid objects id of the database with a filter condition.
        /// 
        /// This method directly scans the handle range of the database, starting at the block table handle,
        /// and collects every handle that resolves to an object id and passes the filter.
        /// </summary>
        /// <param name="db">the source database</param>
        /// <param name="filter">the object filter</param>
        /// <returns>the objects ids as collection</returns>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        /// <exception cref="ArgumentNullException">If the database or the filter is null</exception>
        public static ObjectId[] GetDBObjectIds(this Database db, Func<ObjectId, bool> filter)
        {
            if (null == db)
            {
                throw new ArgumentNullException("null == db");
            }
            if (null == filter)
            {
                throw new ArgumentNullException("null == filter");
            }
            if (db.IsDisposed)
            {
                throw new ArgumentException("true == db.IsDisposed");
            }

            int approx_num_objects = db.ApproxNumObjects;
            List<ObjectId> objectIds = new List<ObjectId>();

            // The scan walks handles from the block table handle up to Handseed, which is the next
            // handle to be assigned. It stops early once as many ids have resolved as
            // ApproxNumObjects reported. Handles below the block table handle are never visited.
            for (long i = db.BlockTableId.Handle.Value; i < db.Handseed.Value && approx_num_objects > 0; ++i)
            {
                Handle h = new Handle(i);

                if (db.TryGetObjectId(h, out ObjectId id))
                {
                    approx_num_objects--;
                    if (filter(id))
                    {
                        objectIds.Add(id);
                    }
                }
            }

            return objectIds.ToArray();
        }

        /// <summary>
        /// Retrun all entity ids of the database.
        /// 
        /// This method scans all not erased block table records for entites.
        /// </summary>
        /// <param name="db">the source database</param>
        /// <returns>the entity ids as collection</returns>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        public static ObjectId[] GetEntityIds(this Database db)
        {
            // An always-true filter returns every entity id.
            return db.GetEntityIds((n) => { return true; });
        }
        /// <summary>
        /// Retrun all entity ids of the database with a filter condition.
        /// 
        /// This method scans all not erased block table records for entites.
        /// </summary>
        /// <param name="db">the source database</param>
        /// <param name="filter">the entity filter</param>
        /// <returns>the entity ids as collection</returns>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        public static ObjectId[] GetEntityIds(this Database db, Func<ObjectId, bool> filter)
        {
            if (null == db)
            {
                throw new ArgumentNullException("null == db");
            }
            if (null == filter)
            {
                throw new ArgumentNullException("null == filter");
            }
            if (db.IsDisposed)
            {
                throw new ArgumentException("true == db.IsDisposed");
            }

            List<ObjectId> objectIds = new List<ObjectId>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Every block table record that is not erased is scanned, covering model space,
                // paper space layouts and block definitions.
                foreach (ObjectId btId in bt.Cast<ObjectId>().Where(n => !n.IsErased))
                {
                    BlockTableRecord btr = tr.GetObject(btId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId id in btr)
                    {
                        if (filter(id))
                        {
                            objectIds.Add(id);
                        }
                    }
                }
                tr.Commit();
            }

            return objectIds.ToArray();
        }
        #endregion

        #region ProxyObjects
        /// <summary>
        /// Explode proxy entity into it's originale entities
        /// </summary>
        /// <param name="proxyEntityId">the proxy entity id</param>
        /// <param name="handOverTo_called">a value indicating whether the entity was delegatet to itself with the ProxyEntities
        /// 'HandOverTo' method</param>
        /// <param name="explodedCount">the count of exploded entities</param>
        /// <param name="writeErrorMessage">a helper method to shorten error handling</param>
        /// <returns>the array of newly created objects id</returns>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        public static ObjectId[] ExplodeProxyEntity(ObjectId proxyEntityId, out bool handOverTo_called, out long explodedCount, WriteMessage writeErrorMessage)
        {
            if (true == proxyEntityId.IsErased)
            {
                throw new ArgumentException("true == proxyEntityId.IsErased");
            }
            if (null == proxyEntityId.Database)
            {
                throw new ArgumentException("null == proxyEntityId.Database");
            }
            if (proxyEntityId.Database.IsDisposed)
            {
                throw new ArgumentException("true == proxyEntityId.Database.IsDisposed");
            }
            if (false == proxyEntityId.ObjectClass.IsDerivedFrom(proxyEntityRXType))
            {
                throw new ArgumentException("false == proxyEntityId.ObjectClass.IsDerivedFrom(proxyEntityRXType)");
            }

            // explodedCount is only ever 0 or 1 for a single call.
            explodedCount = 0;

            Database db = proxyEntityId.Database;
            List<ObjectId> createdObjectsId = new List<ObjectId>();
            using (DBObjectCollection objs = new DBObjectCollection())
            {
                // explode
                using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // The proxy is opened even on a locked layer. Erased proxies are rejected by
                    // the argument check above.
                    ProxyEntity proxyEntity = tr.GetObject(proxyEntityId, OpenMode.ForWrite, false, true) as ProxyEntity;

                    if (proxyEntity.GraphicsMetafileType == GraphicsMetafileType.FullGraphics)
                    {
                        try
                        {
                            // If explode throws, the error is only reported and explodedCount
                            // stays 0. The proxy is still erased or handed over below, so its
                            // geometry is lost.
                            proxyEntity.Explode(objs);
                            explodedCount = explodedCount + 1;
                        }
                        catch (System.Exception ex)
                        {
                            writeErrorMessage("ObjectId: {0}. Error message: {1}\n", proxyEntity.ObjectId, ex.Message);
                        }
                    }

                    if (proxyEntity.GraphicsMetafileType == GraphicsMetafileType.BoundingBox)
                    {
                        // The bounding box becomes a closed rectangle at the minimum Z. Extents
                        // (0,0,1)-(4,2,5) give the corners (0,0,1), (0,2,1), (4,2,1), (4,0,1).
                        Extents3d extents = proxyEntity.GeometricExtents;
                        var points = new Point3dCollection();
                        points.Add(extents.MinPoint);
                        points.Add(new Point3d(extents.MinPoint.X, extents.MaxPoint.Y, extents.MinPoint.Z));
                        points.Add(new Point3d(extents.MaxPoint.X, extents.MaxPoint.Y, extents.MinPoint.Z));
                        points.Add(new Point3d(extents.MaxPoint.X, extents.MinPoint.Y, extents.MinPoint.Z));
                        var polyline3d = new Polyline3d(Poly3dType.SimplePoly, points, true);
                        polyline3d.LayerId = proxyEntity.LayerId;
                        polyline3d.LinetypeId = proxyEntity.LinetypeId;
                        polyline3d.Color = proxyEntity.Color;
                        objs.Add(polyline3d);
                    }

                    // The owner block is opened before the proxy can be disposed, because BlockId
                    // is read from the proxy.
                    BlockTableRecord ownerBlock = tr.GetObject(proxyEntity.BlockId, OpenMode.ForWrite, false) as BlockTableRecord;

                    // Bit 1 of ProxyFlags is read as the erase-allowed flag, the same test
                    // EraseDBObject uses. Only then is a plain Erase done; otherwise the proxy
                    // swaps identity with a scrap Line.
                    if ((proxyEntity.ProxyFlags & 1) == 1)
                    {
                        proxyEntity.Erase();
                        handOverTo_called = false;
                    }
                    else
                    {
                        using (Line scrap = new Line())
                        {
                            //restore the object back into its origional state
                            proxyEntity.HandOverTo(scrap, false, false);
                            scrap.Erase();
                            proxyEntity.Dispose();
                            handOverTo_called = true;
                        }
                    }

                    //insert into the owner block
                    if (objs.Count > 0)
                    {
                        // Only Entity results are appended to the owner block and returned. Other
                        // objects from the explode are skipped.
                        foreach (DBObject obj in objs)
                        {
                            if (obj is Entity ent)
                            {
                                ownerBlock.AppendEntity(ent);
                                tr.AddNewlyCreatedDBObject(ent, true);
                                createdObjectsId.Add(ent.ObjectId);
                            }
                        }
                    }

                    // References that insert the owner block are flagged as graphics-modified so
                    // they show the replaced geometry.
                    ObjectIdCollection ids = ownerBlock.GetBlockReferenceIds(true, true);
                    foreach (ObjectId id in ids)
                    {
                        BlockReference blockRef = tr.GetObject(id, OpenMode.ForWrite, false) as BlockReference;
                        blockRef.RecordGraphicsModified(true);
                    }


                    tr.Commit();
                }

                // The result is empty when nothing was exploded or no entities were produced.
                return createdObjectsId.ToArray();
            }
        }

        /// <summary>
        /// Delete a object from the database.
        /// </summary>
        /// <param name="id">the object to delete</param>
        /// <param name="handOverTo_called">a value indicating whether the entity was delegatet to itself with the <see cref="DBObject.HandOverTo"/> method</param>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        public static void RemoveDBObject(ObjectId id, out bool handOverTo_called)
        {
            if (true == id.IsErased)
            {
                throw new ArgumentException("true == id.IsErased");
            }
            if (null == id.Database)
            {
                throw new ArgumentException("null == id.Database");
            }
            if (id.Database.IsDisposed)
            {
                throw new ArgumentException("true == id.Database.IsDisposed");
            }

            Database mainDB = id.Database;
            using (Transaction tr = mainDB.TransactionManager.StartOpenCloseTransaction())
            {
                DBObject dbObject = tr.GetObject(id, OpenMode.ForWrite, false, true);
                EraseDBObject(dbObject, out handOverTo_called);

                tr.Commit();
            }
        }

        /// <summary>
        /// Erase a DBObject 
        /// </summary>
        /// <param name="obj">the object to Erase</param>
        /// <param name="handOverTo_called">a value indicating whether the entity was delegatet to itself with the <see cref="DBObject.HandOverTo"/> method</param>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        private static void EraseDBObject(DBObject obj, out bool handOverTo_called)
        {
            if (null == obj)
            {
                throw new ArgumentNullException("null == obj");
            }
            if (obj.IsErased)
            {
                throw new ArgumentException("true == obj.IsErased");
            }
            if (obj.IsDisposed)
            {
                throw new ArgumentException("true == obj.IsDisposed");
            }
            if (null == obj.Database)
            {
                throw new ArgumentException("null == obj.Database");
            }
            if (obj.Database.IsDisposed)
            {
                throw new ArgumentException("true == obj.Database.IsDisposed");
            }

            bool eraseAllowed = true;
            if (obj is ProxyObject po)
            {
                // An erase is done only when bit 1 of ProxyFlags is set. Non-proxy objects are
                // always erased.
                eraseAllowed = (po.ProxyFlags & 1) != 0;
            }
            else if (obj is ProxyEntity pe)
            {
                eraseAllowed = (pe.ProxyFlags & 1) != 0;
            }

            if (eraseAllowed)
            {
                // For a real proxy object, erasure is the best you can do.
                obj.Erase(true);
                handOverTo_called = false;
            }
            else
            {
                // The scrap must match the object's kind: a Line for entities, a dictionary for
                // all other objects.
                using (DBObject scrap = (obj is Entity) ? new Line() : new DBDictionary())
                {
                    //restore the object back into its origional state
                    obj.HandOverTo(scrap, false, false);
                    scrap.Erase(true);
                    obj.Dispose();
                    handOverTo_called = true;
                }
            }
        }
        #endregion

        #region Annotationscales

        /// <summary>
        /// Retrun all not used object annotation scale ids
        /// </summary>
        /// <param name="db">the database object</param>
        /// <returns>a list of object id s of all no used annotation scale objects</returns>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        public static ObjectId[] GetFreeAnnotativeScaleIds(this Database db)
        {
            if (null == db)
            {
                throw new ArgumentNullException("null == db");
            }
            if (db.IsDisposed)
            {
                throw new ArgumentException("true == db.IsDisposed");
            }

            using (ObjectIdCollection removeIds = new ObjectIdCollection())
            {
                ObjectContextManager ocm = db.ObjectContextManager;
                if (null != ocm)
                {
                    ObjectContextCollection scaleCollection = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                    if (null != scaleCollection)
                    {
                        foreach (ObjectContext oc in scaleCollection)
                        {
                            // Every annotation scale except the current CANNOSCALE is a candidate.
                            if ((oc is AnnotationScale) && (0 != string.Compare(oc.Name, db.Cannoscale.Name)))
                            {
                                removeIds.Add(new ObjectId(oc.UniqueIdentifier));
                            }
                        }
                        // Purge drops from the collection every id that is still referenced,
                        // leaving only unused scales. It does not erase anything.
                        db.Purge(removeIds);
                    }
                }
                // Ids that are already erased are left out of the result.
                return removeIds.Cast<ObjectId>().Where(x => !x.IsErased && !x.IsEffectivelyErased).ToArray();
            }
        }

        /// <summary>
        /// Remove all free annotative scale objects from the database.
        /// </summary>
        /// <param name="db">the database object</param>
        /// <exception cref="ArgumentException">If all inputs are not correct</exception>
        public static void RemoveFreeAnnotativeScales(this Database db)
        {
            if (null == db)
            {
                throw new ArgumentNullException("null == db");
            }
            if (db.IsDisposed)
            {
                throw new ArgumentException("true == db.IsDisposed");
            }

            ObjectId[] annIds = db.GetFreeAnnotativeScaleIds();

            using (var tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in annIds)
                {
                    // A scale that fails to open or erase is skipped, so the remaining scales are
                    // still processed.
                    try
                    {
                        DBObject dbObject = tr.GetObject(id, OpenMode.ForWrite, false);
                        dbObject.Erase();
                    }
                    catch
                    {
                    }
                }

                tr.Commit();
            }
        }
        #endregion
    }
}
