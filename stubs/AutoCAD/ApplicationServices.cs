// Stand-in for AutoCAD's .NET API (ApplicationServices, EditorInput): one active drawing, the editor writes to standard output.
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }

        public Document Open(string fileName)
        {
            Database db = new Database(false, false);
            db.ReadDwgFile(fileName, FileShare.Read, true, null);
            // Earlier documents are kept nowhere, unlike AutoCAD, whose DocumentCollection
            // enumerates every open document.
            return MdiActiveDocument = new Document(db);
        }
    }

    public class Document
    {
        internal Document(Database db) { Database = db; }
        public Database Database { get; }
        public Editor Editor { get; } = new Editor();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message, params object[] parameter) => Console.Write(message, parameter);
    }
}
