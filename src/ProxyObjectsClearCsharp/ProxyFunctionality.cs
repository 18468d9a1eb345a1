using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace obvaRex
{
    /// <summary>
    /// The work behind the proxy commands, on the active document.
    /// </summary>
    public static class ProxyFunctionality
    {
        /// <summary>
        /// Looked up once and reused by every filter below. IsDerivedFrom also matches classes
        /// derived from the proxy types.
        /// </summary>
        private static RXClass proxyObjectRXType = RXObject.GetClass(typeof(ProxyObject));
        private static RXClass proxyEntityRXType = RXObject.GetClass(typeof(ProxyEntity));

        /// <summary>
        /// Write the count of the live proxy entities and proxy objects of the active document.
        /// </summary>
        public static void Proxy_ShowInfo()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // The erased check keeps objects that are already erased out of both counts.
            int proxyEntityCount = db.GetDBObjectIds(n => !n.IsErased && n.ObjectClass.IsDerivedFrom(proxyEntityRXType)).Length;
            int proxyObjectCount = db.GetDBObjectIds(n => !n.IsErased && n.ObjectClass.IsDerivedFrom(proxyObjectRXType)).Length;

            doc.Editor.WriteMessage("\nProxy entities: {0}\nProxy objects: {1}\n", proxyEntityCount, proxyObjectCount);
        }

        /// <summary>
        /// Explode all proxy entities of the active document into their graphics.
        /// </summary>
        /// <param name="showMessages">a value indicating whether the summary is written</param>
        public static void Proxy_ExplodeAllProxyEntities(bool showMessages)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            ObjectId[] proxyEntityIds = doc.Database.GetEntityIds(n => n.ObjectClass.IsDerivedFrom(proxyEntityRXType));

            long explodedCount = 0;
            long createdCount = 0;
            foreach (ObjectId id in proxyEntityIds)
            {
                bool handOverTo_called;
                long count;
                // explodedCount adds the count reported through the out parameter, not the length
                // of the returned array. ed.WriteMessage is passed in for the messages of each
                // object.
                createdCount = createdCount + ExtensionMethods.ExplodeProxyEntity(id, out handOverTo_called, out count, ed.WriteMessage).Length;
                explodedCount = explodedCount + count;
            }

            // Only the summary is silenced: ed.WriteMessage is still handed to every explode call.
            if (showMessages)
            {
                ed.WriteMessage("\n{0} proxy entities exploded, {1} entities created.\n", explodedCount, createdCount);
            }
        }

        /// <summary>
        /// Remove all proxy objects and proxy entities of the active document.
        /// </summary>
        /// <param name="showMessages">a value indicating whether the summary is written</param>
        public static void Proxy_RemoveAllProxyObjests(bool showMessages)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            // Proxy objects and proxy entities are gathered in one pass, so the summary gives one
            // number for both.
            ObjectId[] proxyIds = doc.Database.GetDBObjectIds(n => !n.IsErased
                && (n.ObjectClass.IsDerivedFrom(proxyObjectRXType) || n.ObjectClass.IsDerivedFrom(proxyEntityRXType)));

            // All ids are collected before the first removal, so removals do not change what the
            // scan finds.
            foreach (ObjectId id in proxyIds)
            {
                bool handOverTo_called;
                ExtensionMethods.RemoveDBObject(id, out handOverTo_called);
            }

            if (showMessages)
            {
                // This is the number of ids found, not the number of removals that succeeded.
                doc.Editor.WriteMessage("\n{0} proxy objects removed.\n", proxyIds.Length);
            }
        }
    }
}
