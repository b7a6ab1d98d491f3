// Stand-in for the AvalancheX framework (not available): the shared cache of code lists (dials),
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.9).
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;

namespace AvalancheX.Caching
{
    /// <summary>
    /// Dials by code, loaded once and kept until RemoveDial. The registry table <c>Dial</c> (columns Code, BOType)
    /// names the dial class that serves a code; that class is loaded through its public static Get(string code).
    /// A code with no registry row becomes a plain <see cref="Dial"/> of the rows of the table named by the code.
    /// </summary>
    public static class DialCache
    {
        /// <summary>The dial code whose table lists the typed dials: rows with Code and BOType (full type name).</summary>
        private const string RegistryCode = "Dial";

        private static readonly ConcurrentDictionary<string, IDial> _dials = new ConcurrentDictionary<string, IDial>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The dial of that code, loaded on first use.</summary>
        public static IDial GetDial(string code)
        {
            return _dials.GetOrAdd(code, Load);
        }

        /// <summary>Forgets the cached dial, so the next GetDial reads it again.</summary>
        public static void RemoveDial(string code)
        {
            _dials.TryRemove(code, out _);
        }

        private static IDial Load(string code)
        {
            IPersister persister = ServiceProvider.GetService<IPersister>();
            string typeName = GetRegisteredTypeName(persister, code);
            if (string.IsNullOrEmpty(typeName))
            {
                return new Dial(persister.Fetch("pDial_S", null, new DataMap { { "Code", code } }));
            }

            Type type = TypeFactory.GetType(typeName)
                ?? throw new InvalidOperationException($"Dial '{code}': type '{typeName}' named in the Dial table was not found.");
            MethodInfo get = type.GetMethod("Get", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null)
                ?? throw new InvalidOperationException($"Dial '{code}': type '{typeName}' has no public static Get(string code).");
            object dial;
            try
            {
                dial = get.Invoke(null, new object[] { code });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            return dial as IDial
                ?? throw new InvalidOperationException($"Dial '{code}': {typeName}.Get(code) did not return a dial.");
        }

        private static string GetRegisteredTypeName(IPersister persister, string code)
        {
            DataMap[] rows = persister.Fetch("pDial_S", null, new DataMap { { "Code", RegistryCode } });
            if (rows == null) return null;
            foreach (DataMap row in rows)
            {
                if (string.Equals(row["Code"] as string, code, StringComparison.OrdinalIgnoreCase))
                {
                    return row["BOType"] as string;
                }
            }
            return null;
        }
    }
}
