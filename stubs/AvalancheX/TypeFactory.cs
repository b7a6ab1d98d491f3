// Stand-in for the AvalancheX framework (not available): resolves a type from its name, written from the callers
// in src/ (see ../shared/reference/avalanchex-api.md §4.1).
using System;
using System.Reflection;

namespace AvalancheX
{
    public static class TypeFactory
    {
        /// <summary>The type of that (full or assembly-qualified) name from any loaded assembly; null when unknown.</summary>
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName)) return null;
            typeName = typeName.Trim();
            Type type = Type.GetType(typeName, false);
            if (type != null) return type;
            string fullName = typeName.Split(',')[0].Trim();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false);
                if (type != null) return type;
            }
            return null;
        }
    }
}
