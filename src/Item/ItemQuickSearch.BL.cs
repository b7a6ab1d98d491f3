/*
 * Searches items as a command object. The private constructor normalizes the inputs into
 * properties, and DataPortalExecute sends them as stored-procedure parameters and reads back an
 * XML output listing matched item ids. Whitespace-only text becomes null and is not sent, and
 * int.MinValue marks producer or sortiment as unset. After execution FoundResults holds the ids in
 * document order and SearchedText is cleared. The static Execute methods build the command, run it
 * through DataPortal and return FoundResults.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using XmlConvert = System.Xml.XmlConvert;
using System.Xml.Linq;

namespace VELVITO.Library.Item
{
    /// <summary>
    ///  Provides way to find <see cref="Item"/> by its name or code.
    /// </summary>
    [Serializable]
    public partial class ItemQuickSearch : CommandBase<ItemQuickSearch>
    {
        #region Business Properties and Methods

        private static IPropertyInfo<string> SearchedTextProperty = RegisterProperty<string>(p => p.SearchedText);
        /// <summary>
        /// Searched text.
        /// </summary>
        public string SearchedText
        {
            get => ReadProperty(SearchedTextProperty);
            private set => LoadProperty(SearchedTextProperty, value);
        }

        private static IPropertyInfo<int[]> FoundResultsProperty = RegisterProperty<int[]>(p => p.FoundResults);
        /// <summary>
        /// Identifiers of found items.
        /// </summary>
        public int[] FoundResults
        {
            get => ReadProperty(FoundResultsProperty);
            private set => LoadProperty(FoundResultsProperty, value);
        }

        private static IPropertyInfo<int[]> IDCatalogTableProperty = RegisterProperty<int[]>(p => p.IDCatalogTable);
        /// <summary>
        /// Identifiers of selected catalogs.
        /// </summary>
        public int[] IDCatalogTable
        {
            get => ReadProperty(IDCatalogTableProperty);
            private set => LoadProperty(IDCatalogTableProperty, value);
        }

        private static IPropertyInfo<int> IDProducerProperty = RegisterProperty<int>(p => p.IDProducer);
        /// <summary>
        /// ID producer.
        /// </summary>
        public int IDProducer
        {
            get => ReadProperty(IDProducerProperty);
            private set => LoadProperty(IDProducerProperty, value);
        }

        private static IPropertyInfo<int> IDSortimentProperty = RegisterProperty<int>(p => p.IDSortiment);
        /// <summary>
        /// ID sortiment.
        /// </summary>
        public int IDSortiment
        {
            get => ReadProperty(IDSortimentProperty);
            private set => LoadProperty(IDSortimentProperty, value);
        }

        #endregion

        private ItemQuickSearch()
        { }

        private ItemQuickSearch(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        private ItemQuickSearch(string searchedText, int[] idCatalogList, int idProducer, int idSortiment)
        {
            // Non-blank text is wrapped as a LIKE pattern, so "abc" becomes "%abc%".
            if (string.IsNullOrWhiteSpace(searchedText))
                this.SearchedText = null;
            else
                this.SearchedText = searchedText.AsSqlLike();
            
            // A null or empty catalog list leaves IDCatalogTable unset, and DataPortalExecute then
            // sends no catalog parameter.
            if (idCatalogList != null && idCatalogList.Count() > 0)
                this.IDCatalogTable = idCatalogList.ToArray();            

            if (idProducer != int.MinValue)
                this.IDProducer = idProducer;

            if (idSortiment != int.MinValue)
                this.IDSortiment = idSortiment;
        }

        #region IDataPortal methods

        protected override void DataPortalExecute()
        {
            var persister = ServiceProvider.GetService<IPersister>();

            // Registers FoundResults as an output parameter with a null starting value. The
            // procedure fills it, and it is read back from the same map after Execute.
            var map = new DataMap()
            {
                { (nameof(FoundResults), new OutputMapping(typeof(XDocument), 20000)), null }
            };

            if (SearchedText != null)
                map[nameof(SearchedText)] = this.SearchedText;

            if (IDCatalogTable != null && IDCatalogTable.Length > 0)
                map[nameof(IDCatalogTable)] = this.IDCatalogTable;

            // Producer and sortiment share one IDHierarchyTable array, producer first. Passing
            // both 7 and 12 sends [7, 12], and passing neither leaves the parameter out.
            var idHierarchy = new System.Collections.Generic.List<int>();

            if (this.IDProducer != int.MinValue)
                idHierarchy.Add(this.IDProducer);

            if (this.IDSortiment != int.MinValue)
                idHierarchy.Add(this.IDSortiment);

            if (idHierarchy.Count() > 0)
                map["IDHierarchyTable"] = idHierarchy.ToArray();
                        
            persister.Execute("pItem_SearchArticle_S", map, -1, false);

            string foundResultsXml = map[nameof(FoundResults)]?.ToString();

            // A null or empty output yields an empty array, so callers never receive null from a
            // completed run.
            if ((!String.IsNullOrEmpty(foundResultsXml)))
            {
                var doc = XDocument.Parse(foundResultsXml);
                var nodes = doc.Descendants("Item");
                // Each Item element, at any depth, must carry an integer IDItem attribute. A
                // missing attribute or non-integer text throws here.
                this.FoundResults = nodes.Select(x => XmlConvert.ToInt32(x.Attribute("IDItem").Value)).ToArray();
            }
            else
                this.FoundResults = new int[0];

            // After a run the command carries an empty SearchedText, not the pattern that was
            // searched.
            this.SearchedText = string.Empty;
        }

        #endregion
    }
}
