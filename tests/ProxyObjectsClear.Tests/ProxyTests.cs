using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using obvaRex;
using ProxyObjectsClear;
using Xunit;

// The stand-in's Application is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProxyObjectsClear.Tests
{
    public class ProxyTests
    {
        private static readonly RXClass proxyObjectClass = RXObject.GetClass(typeof(ProxyObject));
        private static readonly RXClass proxyEntityClass = RXObject.GetClass(typeof(ProxyEntity));

        // Opens the drawing as the active document and runs the action; returns what it wrote and the drawing after it.
        private static (string Output, string Drawing) Run(string drawing, Action<Database> action)
        {
            // Open reads the file and makes its document the active one, so code that works on
            // MdiActiveDocument acts on this drawing.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, drawing);
            Database db = Application.DocumentManager.Open(path).Database;
            StringWriter output = new StringWriter();
            // Redirected after Open and before the action, so the returned output holds only what
            // the action writes.
            Console.SetOut(output);
            action(db);
            StringWriter after = new StringWriter();
            db.SaveAs(after);
            return (output.ToString(), after.ToString());
        }

        /// <summary>
        /// After HandOverTo an id points at the replacing object, so such an id drops out of this
        /// list.
        /// </summary>
        private static ObjectId[] Proxies(Database db, RXClass type) => db.GetDBObjectIds(n => !n.IsErased && n.ObjectClass.IsDerivedFrom(type));

        [Fact]
        public void ProxyInfo_CountsLiveProxyEntitiesAndObjects()
        {
            (string output, _) = Run("line 0,0,0 1,0,0\nproxyentity A 1 full\nblock B\nproxyentity A 1 bbox 0,0,0 1,1,0\nproxyobject C 1\n", db => ProxyCommands.cmd_ProxyShow());

            // The proxy in block B and the full-graphics proxy with no points both count, so the
            // count spans the whole database, not model space alone.
            Assert.Equal("\nProxy entities: 2\nProxy objects: 1\n", output);
        }

        [Fact]
        public void ProxyExplode_TurnsGraphicsIntoEntities()
        {
            (string output, string drawing) = Run("proxyentity A 1 full 0,0,0 1,0,0 1,0,0 1,1,0\nproxyentity A 1 full 2,0,0 3,0,0\n", db => ProxyCommands.cmd_ProxyExplode());

            // The first proxy's four points make two lines and the second's two points one: 2
            // proxies exploded, 3 lines created, in point order.
            Assert.Equal("\n2 proxy entities exploded, 3 entities created.\n", output);
            Assert.Equal("block *Model_Space\nline 0,0,0 1,0,0\nline 1,0,0 1,1,0\nline 2,0,0 3,0,0\n", drawing);
        }

        [Fact]
        public void ProxyRemove_RemovesProxyObjectsAndEntities()
        {
            (string output, string drawing) = Run("line 0,0,0 1,0,0\nproxyentity A 1 full 0,0,0 1,0,0\nproxyobject C 1\n", db => ProxyCommands.cmd_ProxyRemove());

            // The summary counts the proxy entity and the proxy object together.
            Assert.Equal("\n2 proxy objects removed.\n", output);
            Assert.Equal("block *Model_Space\nline 0,0,0 1,0,0\n", drawing);
        }

        [Fact]
        public void ProxyClear_ExplodesThenRemoves_TheLispFormWithoutSummary()
        {
            const string Drawing = "proxyentity A 1 full 0,0,0 1,0,0\nproxyobject C 1\n";
            (string command, string drawing) = Run(Drawing, db => ProxyCommands.cmd_ProxyClear());
            (string lisp, string lispDrawing) = Run(Drawing, db => ProxyCommands.lisp_ProxyClear(null));

            // The command form is expected to explode first, leaving only the proxy object to
            // remove, so it reports 1; the lisp form writes nothing yet leaves the same drawing.
            Assert.Equal("\n1 proxy objects removed.\n", command);
            Assert.Equal("", lisp);
            Assert.Equal("block *Model_Space\nline 0,0,0 1,0,0\n", drawing);
            Assert.Equal(drawing, lispDrawing);
        }

        [Fact]
        public void ObjectIds_AllAndFiltered()
        {
            Run("line 0,0,0 1,0,0\nproxyentity A 1 full\nproxyobject C 1\n", db =>
            {
                // the block table, model space, the line, the proxy entity, the proxy object
                Assert.Equal(5, db.GetDBObjectIds().Length);
                Assert.Single(Proxies(db, proxyObjectClass));
                // The line and the proxy entity; the proxy object is not an entity.
                Assert.Equal(2, db.GetEntityIds().Length);
                Assert.Single(db.GetEntityIds(n => n.ObjectClass.IsDerivedFrom(proxyEntityClass)));
            });
        }

        [Fact]
        public void FreeAnnotativeScales_AreNeitherCurrentNorUsed()
        {
            (_, string drawing) = Run("scale 1:1\nscale 1:2\nscale 1:5\nline 0,0,0 1,0,0 1:2\n", db =>
            {
                // 1:1 is current as the first scale record and the line uses 1:2, so only 1:5 is
                // free.
                Assert.Single(db.GetFreeAnnotativeScaleIds());
                db.RemoveFreeAnnotativeScales();
                Assert.Empty(db.GetFreeAnnotativeScaleIds());
            });

            Assert.Equal("scale 1:1\nscale 1:2\nblock *Model_Space\nline 0,0,0 1,0,0 1:2\n", drawing);
        }

        [Fact]
        public void ProxyWithoutEraseFlag_IsHandedOverAndGone()
        {
            (_, string drawing) = Run("proxyentity A 0 full 0,0,0 1,0,0\nproxyentity A 0 full\nproxyobject C 0\n", db =>
            {
                // Flags 0 lack the erase-allowed bit, so Erase throws eNotAllowedForThisProxy and
                // each helper is expected to report HandOverTo instead.
                bool handOverTo_called;
                long explodedCount;
                ExtensionMethods.ExplodeProxyEntity(Proxies(db, proxyEntityClass)[0], out handOverTo_called, out explodedCount, (m, p) => { });
                Assert.True(handOverTo_called);
                ExtensionMethods.RemoveDBObject(Proxies(db, proxyObjectClass)[0], out handOverTo_called);
                Assert.True(handOverTo_called);
                // With the first proxy exploded, index 0 is now the second proxy entity, which has
                // no graphics.
                ExtensionMethods.RemoveDBObject(Proxies(db, proxyEntityClass)[0], out handOverTo_called);
                Assert.True(handOverTo_called);
                Assert.Empty(Proxies(db, proxyEntityClass));
                Assert.Empty(Proxies(db, proxyObjectClass));
            });

            Assert.Equal("block *Model_Space\nline 0,0,0 1,0,0\n", drawing);
        }

        [Fact]
        public void BoundingBoxProxyInBlock_BecomesClosedPolylineInThatBlock()
        {
            (_, string drawing) = Run("block B\nproxyentity A 1 bbox 1,2,0 4,6,0\nblock *Model_Space\ninsert B 0,0,0\n", db => ProxyCommands.lisp_ProxyExplode());

            // The box from 1,2 to 4,6 gives its corners min-min, min-max, max-max, max-min, placed
            // in block B where the proxy was.
            Assert.Equal("block B\npolyline3d 1,2,0 1,6,0 4,6,0 4,2,0\nblock *Model_Space\ninsert B 0,0,0\n", drawing);
        }

        [Fact]
        public void ExplodeError_IsWrittenAndTheOtherProxiesExploded()
        {
            (string output, string drawing) = Run("proxyentity A 1 full\nproxyentity A 1 full 0,0,0 1,0,0\n", db => ProxyCommands.cmd_ProxyExplode());

            // The first proxy, handle 3, has no points, so Explode throws eNotApplicable; the
            // error is written and the second proxy still explodes, and the failed one is absent
            // from the saved drawing too.
            Assert.Equal("ObjectId: (3). Error message: eNotApplicable\n\n1 proxy entities exploded, 1 entities created.\n", output);
            Assert.Equal("block *Model_Space\nline 0,0,0 1,0,0\n", drawing);
        }

        [Fact]
        public void ErasedIdAndNullFilter_AreRefused()
        {
            Run("proxyobject C 1\n", db =>
            {
                ObjectId id = Proxies(db, proxyObjectClass)[0];
                bool handOverTo_called;
                long explodedCount;
                ExtensionMethods.RemoveDBObject(id, out handOverTo_called);
                // The first call erased the object, so the same id is refused afterwards.
                Assert.Throws<ArgumentException>(() => ExtensionMethods.RemoveDBObject(id, out handOverTo_called));
                Assert.Throws<ArgumentException>(() => ExtensionMethods.ExplodeProxyEntity(id, out handOverTo_called, out explodedCount, (m, p) => { }));
                Assert.Throws<ArgumentNullException>(() => db.GetDBObjectIds(null));
                Assert.Throws<ArgumentNullException>(() => db.GetEntityIds(null));
            });
        }
    }
}
