using System.Threading.Tasks;

namespace VELVITO.Library.Doc
{
    public sealed partial class DocExtDataCollection
    {
        /// <summary>
        /// Loads the rows of the given documents for this collection's document type, as a new
        /// collection. Without ids (a filter that was not applied) the result is empty.
        /// </summary>
        public Task<DocExtDataCollection> LoadDataAsync(int[] docIdList)
        {
            if (docIdList == null)
            {
                return Task.FromResult(New(_docTypeCode));
            }
            return GetAsync(docIdList, _docTypeCode);
        }
    }
}
