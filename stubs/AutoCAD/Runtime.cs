// Stand-in for AutoCAD's .NET API (Runtime, Geometry, Colors): the attributes that AutoCAD reads from a plug-in, classes by .NET type, points.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public enum CommandFlags { Modal }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public class RXObject
    {
        /// <summary>
        /// Each call makes a new RXClass, unlike AutoCAD, which returns the one registered class,
        /// so two results for one type are not the same reference.
        /// </summary>
        public static RXClass GetClass(Type type) => new RXClass(type);
    }

    public class RXClass
    {
        private readonly Type type;
        internal RXClass(Type type) { this.type = type; }
        public bool IsDerivedFrom(RXClass other) => other.type.IsAssignableFrom(type);
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Point3dCollection : List<Point3d> { }
}

namespace Autodesk.AutoCAD.Colors
{
    public class Color { }
}
