using System.Threading.Tasks;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Finds the documents a document browser shows.
    /// </summary>
    public static class DocExtBrowserManager
    {
        /// <summary>
        /// The ids of the documents that match the filter (pDocExtFilter_S through the filter's own
        /// search); null when the filter is not applied, as DocExtFilter.SearchAsync gives.
        /// </summary>
        public static Task<int[]> GetDocListAsync(DocExtFilter criteria)
        {
            return criteria.SearchAsync();
        }
    }
}
