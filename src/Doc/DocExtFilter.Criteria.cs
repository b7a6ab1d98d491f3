namespace VELVITO.Library.Doc
{
    public sealed partial class DocExtFilter
    {
        /// <summary>
        /// The search criteria: the filter itself, whose properties are the parameters of the search.
        /// </summary>
        public DocExtFilter Criteria
        {
            get { return this; }
        }
    }
}
