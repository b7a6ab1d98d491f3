/*
 * A browser for one document type that holds the type code, a search filter and a data collection.
 * Get builds it through the private Fetch, which loads the code, a new filter and a new collection
 * for that code, then marks the object old. SearchAsync asks DocExtBrowserManager for the document
 * IDs matching the filter criteria. It passes them to the current collection's LoadDataAsync and
 * stores the result as Collection.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Read only grid for documents with additional data managed by editor
    /// </summary>
    [Serializable]
    public sealed class DocExtBrowser : AvalancheX.BusinessBase<DocExtBrowser>
    {
        #region BuisenessProperties

        private static IPropertyInfo<string> DocTypeCodeProperty = RegisterProperty<string>(p => p.DocTypeCode);
        private static IPropertyInfo<DocExtFilter> FilterProperty = RegisterProperty<DocExtFilter>(p => p.Filter, new TrackStatus(false, false, true));
        private static IPropertyInfo<DocExtDataCollection> CollectionProperty = RegisterProperty<DocExtDataCollection>(p => p.Collection, new TrackStatus(false, false, true));
        #endregion

        #region Properties

        public string DocTypeCode
        {
            get { return ReadProperty(DocTypeCodeProperty); }
        }

        public DocExtFilter Filter
        {
            get { return ReadProperty(FilterProperty); }
        }

        public DocExtDataCollection Collection
        {
            get { return ReadProperty(CollectionProperty); }
            // Internal setter, used by SearchAsync to swap in loaded data.
            internal set { SetProperty(CollectionProperty, value); }
        }

        #endregion

        #region Methods

        public bool CanSearch()
        {
            // Searching needs both a filter that allows it and no pending busy operation.
            return this.Filter.CanSearch() && !this.IsBusy;
        }


        public async Task SearchAsync()
        {
            using (BypassPropertyChecks)
            {
                // The IDs are fetched first and then loaded into the collection, one await after
                // the other.
                int[] docIdList = await DocExtBrowserManager.GetDocListAsync(Filter.Criteria);
                // The collection returned by LoadDataAsync replaces Collection.
                Collection = await this.Collection.LoadDataAsync(docIdList);
            }
        }


        #endregion

        #region Data Access

        public static DocExtBrowser Get(string docTypeCode)
        {
            // Public entry point; wraps the type code in the private Criteria.
            return Get(new Criteria(docTypeCode));
        }

        #endregion

        #region DataPortal

        private static DocExtBrowser Get(Criteria criteria)
        {
            DocExtBrowser result = new DocExtBrowser();
            // Fetch runs locally on the new instance rather than loading from stored data.
            result.Fetch(criteria);
            return result;
        }

        private void Fetch(Criteria criteria)
        {
            LoadProperty(DocTypeCodeProperty, criteria.DocTypeCode);
            LoadProperty(FilterProperty, DocExtFilter.New());
            // The collection is created for the same type code that the browser stores.
            LoadProperty(CollectionProperty, DocExtDataCollection.New(criteria.DocTypeCode));
            // Marks the browser old so it is not treated as a new object.
            this.MarkOld();
        }
        private DocExtBrowser() { /* require use of factory method */ }

        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {

            #region BusinessProperties
            /// <summary>
            /// The criteria carry only the document type code.
            /// </summary>
            private static IPropertyInfo<string> DocTypeCodeProperty = RegisterProperty<string>(p => p.DocTypeCode);
            public string DocTypeCode
            {
                get { return ReadProperty(DocTypeCodeProperty); }
                private set { LoadProperty(DocTypeCodeProperty, value); }
            }

            #endregion

            #region DataAccess

            public Criteria(string docTypeCode)
            {
                this.DocTypeCode = docTypeCode;
            }
            #endregion

            #region DataPoral

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
            #endregion

        }

        /// <summary>
        /// Constructor used when the browser is deserialized.
        /// </summary>
        private DocExtBrowser(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
