// Stand-in for the AvalancheX framework (not available): how entries of a tree dial are selected,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.8).
namespace AvalancheX.Tools
{
    public enum DialSelectionMode
    {
        /// <summary>Selecting an entry affects only that entry.</summary>
        None = 0,
        /// <summary>Selecting an entry selects its child entries too.</summary>
        Cascade = 1
    }
}
