using System;
using System.IO;

using Autodesk.AutoCAD.DatabaseServices;
using obvaRex;

// Reads the drawing named on the command line as a side database and removes its free annotation scales.
using (Database db = new Database(false, true))
{
    db.ReadDwgFile(args[0], FileShare.Read, true, "");

    Console.WriteLine("Objects: {0}", db.GetDBObjectIds().Length);
    Console.WriteLine("Entities: {0}", db.GetEntityIds().Length);
    Console.WriteLine("Free annotation scales: {0}", db.GetFreeAnnotativeScaleIds().Length);

    // The counts above are taken before the removal, and the loop below lists only the annotation
    // scales that are left after it.
    db.RemoveFreeAnnotativeScales();
    foreach (ObjectContext scale in db.ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES"))
    {
        Console.WriteLine("Annotation scale left: {0}", scale.Name);
    }
}
