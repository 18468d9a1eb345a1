// Stand-in for AutoCAD's .NET API: a drawing is read from, and written to, the text form that the README describes.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        /// <summary>
        /// Reads the text form, not DWG, and ignores the last three arguments; objects are added to
        /// those the database already holds, where AutoCAD's ReadDwgFile replaces its contents.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare shareOption, bool allowCPConversion, string password)
        {
            BlockTable table = (BlockTable)BlockTableId.Object;
            BlockTableRecord block = Record("*Model_Space");
            foreach (string text in File.ReadAllLines(fileName))
            {
                string[] f = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (0 == f.Length || f[0].StartsWith("#"))
                {
                    continue;
                }
                Point3d[] points = f.Where(s => s.Contains(',')).Select(Point).ToArray();
                switch (f[0])
                {
                    case "scale":
                        AddDBObject(new ScaleRecord { Name = f[1] });
                        break;
                    case "block":
                        block = Record(f[1]);
                        if (null == block)
                        {
                            block = new BlockTableRecord { Name = f[1] };
                            table.Records.Add(Add(block, BlockTableId));
                        }
                        break;
                    case "line":
                        Line line = new Line(points[0], points[1]);
                        block.AppendEntity(line);
                        foreach (string name in f.Skip(3))
                        {
                            line.AddContext(Live.OfType<ScaleRecord>().First(s => name == s.Name).Context);
                        }
                        break;
                    case "polyline3d":
                        Point3dCollection vertices = new Point3dCollection();
                        vertices.AddRange(points);
                        block.AppendEntity(new Polyline3d(Poly3dType.SimplePoly, vertices, true));
                        break;
                    case "insert":
                        block.AppendEntity(new BlockReference(points[0], Record(f[1]).ObjectId));
                        break;
                    case "proxyentity":
                        GraphicsMetafileType type = "bbox" == f[3] ? GraphicsMetafileType.BoundingBox : GraphicsMetafileType.FullGraphics;
                        block.AppendEntity(new ProxyEntity(f[1], int.Parse(f[2]), type, points));
                        break;
                    case "proxyobject":
                        AddDBObject(new ProxyObject(f[1], int.Parse(f[2])));
                        break;
                    default:
                        throw new FormatException("Not a line of a drawing: " + text);
                }
            }
        }

        // Writes the live objects: the scales, the blocks (model space last, after the blocks that it inserts), the proxy objects.
        public void SaveAs(TextWriter writer)
        {
            // Unlike AutoCAD's SaveAs, which takes a file name and a DWG version, this writes the
            // text form to the given writer.
            foreach (ScaleRecord scale in Live.OfType<ScaleRecord>())
            {
                writer.WriteLine("scale " + scale.Name);
            }
            BlockTableRecord[] blocks = Live.OfType<BlockTableRecord>().ToArray();
            foreach (BlockTableRecord block in blocks.Skip(1).Append(blocks[0]))
            {
                writer.WriteLine("block " + block.Name);
                foreach (ObjectId id in block)
                {
                    writer.WriteLine(Text(id.Object));
                }
            }
            foreach (ProxyObject proxy in Live.OfType<ProxyObject>())
            {
                writer.WriteLine($"proxyobject {proxy.OriginalClassName} {proxy.ProxyFlags}");
            }
        }

        private BlockTableRecord Record(string name) => Live.OfType<BlockTableRecord>().FirstOrDefault(r => name == r.Name);

        private static string Text(DBObject obj) => obj switch
        {
            Line l => "line " + Text(l.StartPoint, l.EndPoint) + string.Concat(l.Contexts.Select(c => " " + ((ScaleRecord)c.Object).Name)),
            Polyline3d p => "polyline3d " + Text(p.Vertices),
            BlockReference r => $"insert {((BlockTableRecord)r.RecordId.Object).Name} {Text(r.Position)}",
            ProxyEntity e => $"proxyentity {e.OriginalClassName} {e.ProxyFlags} {(GraphicsMetafileType.BoundingBox == e.GraphicsMetafileType ? "bbox" : "full")} {Text(e.Graphics)}".TrimEnd(),
            _ => throw new NotSupportedException(obj.GetType().Name),
        };

        private static string Text(params Point3d[] points) =>
            string.Join(" ", points.Select(p => string.Join(",", new[] { p.X, p.Y, p.Z }.Select(d => d.ToString(CultureInfo.InvariantCulture)))));

        private static Point3d Point(string text)
        {
            double[] c = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(c[0], c[1], c[2]);
        }
    }
}
