// Stand-in for the AvalancheX framework (not available): the kinds of tool-permission tree nodes, written from the
// callers in src/ (Common/ProjectUserToolDial.cs compares IDToolType with them; not listed in avalanchex-api.md).
namespace AvalancheX.Tools
{
    /// <summary>Node kinds of a tool tree: the root, a controller under it, a web method under a controller.</summary>
    public enum ToolType
    {
        Root = 1,
        Controller = 2,
        Web = 3
    }
}
