// Stand-in for AutoCAD's .NET API (DatabaseServices): a drawing held in memory, its objects by handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
    }

    // Where an id points: AutoCAD's id stub. HandOverTo puts another object in it.
    internal class Slot
    {
        public Database Database;
        public Handle Handle;
        public DBObject Object;
    }

    public struct ObjectId
    {
        // Every slot made; an id's IntPtr is its place in this list, plus one.
        private static readonly List<Slot> slots = new List<Slot>();
        private readonly IntPtr stub;

        public static readonly ObjectId Null = default;
        public ObjectId(IntPtr stub) { this.stub = stub; }

        internal static ObjectId Add(Database db, long handle, DBObject obj)
        {
            slots.Add(new Slot { Database = db, Handle = new Handle(handle), Object = obj });
            return new ObjectId(slots.Count);
        }

        internal IntPtr Stub => stub;
        internal Slot Slot => IntPtr.Zero == stub ? null : slots[(int)stub - 1];
        internal DBObject Object => Slot?.Object;
        public Handle Handle => Slot?.Handle ?? default;
        public Database Database => Slot?.Database;
        public bool IsErased => Object?.IsErased ?? false;
        /// <summary>
        /// Only the object's own flag counts here; AutoCAD's IsEffectivelyErased is also true when
        /// an owner of the object is erased.
        /// </summary>
        public bool IsEffectivelyErased => IsErased;
        public RXClass ObjectClass => RXObject.GetClass(Object.GetType());
        public override string ToString() => "(" + Handle.Value + ")";
    }

    public enum OpenMode { ForRead, ForWrite }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
        public Transaction StartOpenCloseTransaction() => new Transaction();
    }

    // Changes go straight to the drawing: there is no rollback.
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased = false, bool forceOpenOnLockedLayer = false)
        {
            DBObject obj = id.Object;
            if (obj.IsErased && !openErased)
            {
                throw new InvalidOperationException("eWasErased");
            }
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        public void Dispose() { }
    }

    public class DBObject : IDisposable
    {
        internal ObjectId OwnerId;
        internal readonly List<ObjectId> Contexts = new List<ObjectId>();

        public ObjectId ObjectId { get; internal set; }
        public Database Database => ObjectId.Database;
        public bool IsErased { get; private set; }
        public bool IsDisposed { get; private set; }
        internal virtual bool EraseAllowed => true;

        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            if (erasing && !EraseAllowed)
            {
                throw new InvalidOperationException("eNotAllowedForThisProxy");
            }
            IsErased = erasing;
        }

        /// <summary>
        /// keepXData and keepExtDict are ignored here; AutoCAD moves the XData and extension
        /// dictionary to the new object as these flags ask.
        /// </summary>
        public void HandOverTo(DBObject newObject, bool keepXData, bool keepExtDict)
        {
            ObjectId.Slot.Object = newObject;
            newObject.ObjectId = ObjectId;
            newObject.OwnerId = OwnerId;
            ObjectId = ObjectId.Null;
        }

        // AutoCAD opens a new wrapper each time: only an object out of the drawing is gone for good.
        public void Dispose() => IsDisposed |= null == Database;

        public void AddContext(ObjectContext context) => Contexts.Add(new ObjectId(context.UniqueIdentifier));
    }

    public class Entity : DBObject
    {
        public ObjectId BlockId => OwnerId;
        public ObjectId LayerId { get; set; }
        public ObjectId LinetypeId { get; set; }
        public Color Color { get; set; }
        public void RecordGraphicsModified(bool setModified) { }
    }

    public class Line : Entity
    {
        internal readonly Point3d StartPoint, EndPoint;
        public Line() { }
        public Line(Point3d startPoint, Point3d endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
    }

    public enum Poly3dType { SimplePoly }

    public class Polyline3d : Entity
    {
        internal readonly Point3d[] Vertices;
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed) { Vertices = vertices.ToArray(); }
    }

    public class BlockReference : Entity
    {
        internal readonly Point3d Position;
        internal readonly ObjectId RecordId;
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; RecordId = blockTableRecord; }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    public enum GraphicsMetafileType { FullGraphics, BoundingBox }

    public class ProxyEntity : Entity
    {
        // Full graphics: the ends of its lines, two by two; bounding box: min and max.
        internal readonly Point3d[] Graphics;

        internal ProxyEntity(string originalClassName, int proxyFlags, GraphicsMetafileType type, Point3d[] graphics)
        {
            OriginalClassName = originalClassName;
            ProxyFlags = proxyFlags;
            GraphicsMetafileType = type;
            Graphics = graphics;
        }

        public string OriginalClassName { get; }
        public int ProxyFlags { get; }
        public GraphicsMetafileType GraphicsMetafileType { get; }
        /// <summary>
        /// For full graphics these are the two ends of the first line, not the box around all of
        /// the graphics as in AutoCAD.
        /// </summary>
        public Extents3d GeometricExtents => new Extents3d(Graphics[0], Graphics[1]);
        internal override bool EraseAllowed => 1 == (ProxyFlags & 1);

        public void Explode(DBObjectCollection entitySet)
        {
            if (GraphicsMetafileType.FullGraphics != GraphicsMetafileType || 0 == Graphics.Length)
            {
                throw new InvalidOperationException("eNotApplicable");
            }
            for (int i = 0; i + 1 < Graphics.Length; i += 2)
            {
                entitySet.Add(new Line(Graphics[i], Graphics[i + 1]));
            }
        }
    }

    public class ProxyObject : DBObject
    {
        internal ProxyObject(string originalClassName, int proxyFlags) { OriginalClassName = originalClassName; ProxyFlags = proxyFlags; }
        public string OriginalClassName { get; }
        public int ProxyFlags { get; }
        internal override bool EraseAllowed => 1 == (ProxyFlags & 1);
    }

    public class BlockTable : DBObject, IEnumerable
    {
        internal readonly List<ObjectId> Records = new List<ObjectId>();
        public IEnumerator GetEnumerator() => Records.GetEnumerator();
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        internal readonly List<ObjectId> Entities = new List<ObjectId>();
        public string Name { get; internal set; }
        public IEnumerator GetEnumerator() => Entities.Where(id => !id.IsErased).GetEnumerator();

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity, ObjectId);
            Entities.Add(id);
            return id;
        }

        /// <summary>
        /// directOnly and forceValidity are ignored: only live references that insert this record
        /// itself are found, while AutoCAD with directOnly false also gives references through
        /// nested blocks.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            ids.AddRange(Database.Live.OfType<BlockReference>().Where(r => r.RecordId.Equals(ObjectId)).Select(r => r.ObjectId));
            return ids;
        }
    }

    public class DBDictionary : DBObject { }

    // The object that stores an annotation scale in the drawing.
    internal class ScaleRecord : DBObject
    {
        internal string Name;
        internal AnnotationScale Context => new AnnotationScale { Name = Name, UniqueIdentifier = ObjectId.Stub };
    }

    public class ObjectContext
    {
        public string Name { get; internal set; }
        public IntPtr UniqueIdentifier { get; internal set; }
    }

    public class AnnotationScale : ObjectContext { }

    public class ObjectContextCollection : List<ObjectContext> { }

    public class ObjectContextManager
    {
        private readonly Database db;
        internal ObjectContextManager(Database db) { this.db = db; }

        public ObjectContextCollection GetContextCollection(string name)
        {
            if ("ACDB_ANNOTATIONSCALES" != name)
            {
                return null;
            }
            ObjectContextCollection scales = new ObjectContextCollection();
            scales.AddRange(db.Live.OfType<ScaleRecord>().Select(s => s.Context));
            return scales;
        }
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class ObjectIdCollection : List<ObjectId>, IDisposable
    {
        public void Dispose() { }
    }

    public class ResultBuffer { }

    public partial class Database : IDisposable
    {
        // By handle: the object of handle h is at h - 1.
        private readonly List<ObjectId> ids = new List<ObjectId>();

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            // Both flags are ignored: the drawing starts with only a block table and model space,
            // while AutoCAD with buildDefaultDrawing true also makes paper space, layer 0 and the
            // other default tables.
            BlockTable table = new BlockTable();
            AddDBObject(table);
            table.Records.Add(Add(new BlockTableRecord { Name = "*Model_Space" }, BlockTableId));
        }

        public bool IsDisposed { get; private set; }
        public int ApproxNumObjects => ids.Count;
        public Handle Handseed => new Handle(ids.Count + 1);
        public ObjectId BlockTableId => ids[0];
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public ObjectContextManager ObjectContextManager => new ObjectContextManager(this);
        /// <summary>
        /// The current scale is just the first scale record made, even an erased one, not the one
        /// that CANNOSCALE names as in AutoCAD.
        /// </summary>
        public AnnotationScale Cannoscale => ids.Select(id => id.Object).OfType<ScaleRecord>().FirstOrDefault()?.Context;
        internal IEnumerable<DBObject> Live => ids.Select(id => id.Object).Where(o => !o.IsErased);

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            bool held = 1 <= handle.Value && handle.Value <= ids.Count;
            id = held ? ids[(int)handle.Value - 1] : ObjectId.Null;
            return held;
        }

        public ObjectId AddDBObject(DBObject obj) => Add(obj, ObjectId.Null);

        internal ObjectId Add(DBObject obj, ObjectId ownerId)
        {
            obj.ObjectId = ObjectId.Add(this, ids.Count + 1, obj);
            obj.OwnerId = ownerId;
            ids.Add(obj.ObjectId);
            return obj.ObjectId;
        }

        /// <summary>
        /// Only context references from live objects keep an id in the collection; AutoCAD also
        /// counts every other hard reference, such as an insert's reference to its block record.
        /// </summary>
        public void Purge(ObjectIdCollection ids) => ids.RemoveAll(id => Live.Any(o => o.Contexts.Contains(id)));

        public void Dispose() => IsDisposed = true;
    }
}
