// Stand-in for AutoCAD's command line: opens the drawing named on the command line, NETLOADs plug-ins,
// runs their commands and lisp functions as typed on standard input, and at the end writes the drawing out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
Dictionary<string, MethodInfo> functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
Application.DocumentManager.Open(args[0]);

for (string line; null != (line = Console.ReadLine());)
{
    line = line.Trim();
    if (0 == line.Length)
    {
        continue;
    }
    Console.WriteLine("Command: " + line);
    bool lisp = line.StartsWith('(') && line.EndsWith(')');
    string name = lisp ? line[1..^1].Trim() : line;
    if (line.StartsWith("NETLOAD ", StringComparison.OrdinalIgnoreCase))
    {
        Assembly plugIn = Assembly.LoadFrom(Path.GetFullPath(line.Substring(8).Trim()));
        foreach (MethodInfo method in plugIn.GetCustomAttributes<CommandClassAttribute>().SelectMany(c => c.Type.GetMethods()))
        {
            CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
            LispFunctionAttribute function = method.GetCustomAttribute<LispFunctionAttribute>();
            if (null != command)
            {
                commands[command.GlobalName] = method;
            }
            if (null != function)
            {
                functions[function.GlobalName] = method;
            }
        }
    }
    else if ((lisp ? functions : commands).TryGetValue(name, out MethodInfo method))
    {
        try
        {
            // Every parameter gets null, so a lisp function sees none of the typed arguments,
            // unlike AutoCAD, which passes them in a ResultBuffer; and no instance is made, as
            // AutoCAD does for instance methods.
            object result = method.Invoke(null, new object[method.GetParameters().Length]);
            if (lisp)
            {
                Console.WriteLine(result ?? "nil");
            }
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine("; error: " + ex.InnerException.Message);
        }
    }
    else
    {
        Console.WriteLine(lisp ? "; error: no function definition: " + name : "Unknown command \"" + name + "\".");
    }
}

Application.DocumentManager.MdiActiveDocument.Database.SaveAs(Console.Out);
