// Stand-in for the AvalancheX framework (not available): framework-wide names, written from the callers in src/
// (Common/ProjectUserToolDial.cs reads AvalancheX.Common.Base.AvalancheControllerRootName; not listed in avalanchex-api.md).
namespace AvalancheX.Common
{
    public static class Base
    {
        /// <summary>The Code of the root node of a tool-permission tree.</summary>
        public const string AvalancheControllerRootName = "Root";
    }
}
