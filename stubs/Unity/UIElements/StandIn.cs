// Stand-in plumbing shared by the UI Toolkit and editor stand-ins: type lookup over the loaded assemblies and an opt-in trace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.UIElements
{
    internal static class LoadedTypes
    {
        static readonly string UnityAssembly = typeof(Object).Assembly.GetName().Name;

        // The types of the assemblies built against this stand-in (and of the stand-in itself).
        internal static IEnumerable<Type> UnityTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != typeof(Object).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == UnityAssembly)) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types) yield return type;
            }
        }

        // "Namespace.Type, Assembly" (or just "Namespace.Type") looked up in the loaded assemblies.
        internal static Type Find(string assemblyQualifiedName)
        {
            var comma = assemblyQualifiedName.IndexOf(',');
            var typeName = (comma < 0 ? assemblyQualifiedName : assemblyQualifiedName.Substring(0, comma)).Trim();
            var assemblyName = comma < 0 ? null : assemblyQualifiedName.Substring(comma + 1).Split(',')[0].Trim();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assemblyName != null && assembly.GetName().Name != assemblyName) continue;
                var type = assembly.GetType(typeName, false);
                if (type != null) return type;
            }
            return null;
        }
    }

    // Set UNITY_STANDIN_TRACE=1 to see, on standard error, the lookups that find nothing (element queries, asset paths).
    internal static class StandInTrace
    {
        static readonly bool enabled = Environment.GetEnvironmentVariable("UNITY_STANDIN_TRACE") == "1";

        internal static void Write(string message)
        {
            if (enabled) Console.Error.WriteLine("[unity stand-in] " + message);
        }
    }
}
