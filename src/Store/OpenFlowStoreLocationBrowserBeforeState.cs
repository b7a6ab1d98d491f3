/*
 * Result of preparing the store location browser: Cancel, Continue or SkipBrowser.
 */
namespace VELVITO.Library.Store
{
    public enum OpenFlowStoreLocationBrowserBeforeState
    {
        Cancel,
        Continue,
        SkipBrowser
    }
}
