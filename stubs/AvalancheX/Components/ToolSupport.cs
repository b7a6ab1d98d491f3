// Stand-in for the AvalancheX framework (not available): static access to the shared code lists (dials),
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.9).
using System;
using System.Threading.Tasks;
using AvalancheX.Caching;
using AvalancheX.Tools;

namespace AvalancheX.Components
{
    public static class ToolSupport
    {
        /// <summary>The "no id" value that the code compares identifiers with.</summary>
        public const int InValidIDValue = int.MinValue;

        /// <summary>The dial of that code, from the shared cache.</summary>
        public static IDial GetDial(string code)
        {
            return DialCache.GetDial(code);
        }

        /// <summary>As GetDial; runs on the caller's thread (a cached dial needs no waiting), failures end up in the task.</summary>
        public static Task<IDial> GetDialAsync(string code)
        {
            try
            {
                return Task.FromResult(GetDial(code));
            }
            catch (Exception ex)
            {
                return Task.FromException<IDial>(ex);
            }
        }
    }
}
