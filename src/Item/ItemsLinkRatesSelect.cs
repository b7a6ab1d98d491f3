using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using System.Globalization;
using AvalancheX.Services;
namespace VELVITO.Library.Item
{  
    /// <summary>
	/// Items links rates select.
	/// </summary>
	[Serializable]
    public sealed class ItemsLinkRatesSelect : CommandBase<ItemsLinkRatesSelect>
    {
        /// <summary>
        /// Sent to the stored procedure as the ItemCodeFromTable input. Its codes become the keys
        /// of Result.
        /// </summary>
        private static readonly IPropertyInfo<List<string>> ItemCodeFromListProperty = RegisterProperty<List<string>>(p => p.ItemCodeFromList);
		/// <summary>
		/// Gets the item code from list.
		/// </summary>
		/// <value>
		/// The item code from list.
		/// </value>
		public List<string> ItemCodeFromList
        {
            get { return ReadProperty<List<string>>(ItemCodeFromListProperty); }
            private set { LoadProperty<List<string>>(ItemCodeFromListProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);
		/// <summary>
		/// Gets the id catalog.
		/// </summary>
		/// <value>
		/// The id catalog.
		/// </value>
		public int IDCatalog
        {
            get { return ReadProperty<int>(IDCatalogProperty); }
            private set { LoadProperty<int>(IDCatalogProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDItemLinkTypeProperty = RegisterProperty<int>(p => p.IDItemLinkType);
		/// <summary>
		/// Gets the type of the id item link.
		/// </summary>
		/// <value>
		/// The type of the id item link.
		/// </value>
		public int IDItemLinkType
        {
            get { return ReadProperty<int>(IDItemLinkTypeProperty); }
            private set { LoadProperty<int>(IDItemLinkTypeProperty, value); }
        }

        /// <summary>
        /// The raw XML is carried back from the portal in this property. It is parsed into Result
        /// only after the command returns to the caller.
        /// </summary>
        private static readonly IPropertyInfo<string> ResultXmlProperty = RegisterProperty<string>(p => p.ResultXml);
		/// <summary>
		/// Gets the result XML.
		/// </summary>
		/// <value>
		/// The result XML.
		/// </value>
		public string ResultXml
        {
            get { return ReadProperty<string>(ResultXmlProperty); }
            private set { LoadProperty<string>(ResultXmlProperty, value); }
        }

        private static readonly IPropertyInfo<Dictionary<string, Tuple<int, decimal, string, int, int, decimal>[]>> ResultProperty = RegisterProperty<Dictionary<string, Tuple<int, decimal, string, int, int, decimal>[]>>(p => p.Result);
		/// <summary>
		/// Gets the result.
		/// </summary>
		/// <value>
		/// The result.
		/// </value>
		public Dictionary<string, Tuple<int, decimal, string, int, int, decimal>[]> Result
        {
            get { return ReadProperty<Dictionary<string, Tuple<int, decimal, string, int, int, decimal>[]>>(ResultProperty); }
            private set { LoadProperty<Dictionary<string, Tuple<int, decimal, string, int, int, decimal>[]>>(ResultProperty, value); }
        }

        /// <summary>
		/// Executes the specified item code from list.
		/// </summary>
		/// <param name="itemCodeFromList">The item code from list.</param>
		/// <param name="idCatalog">The id catalog.</param>
		/// <param name="idItemLinkType">Type of the id item link.</param>
		/// <returns>
		/// Items link rates select.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">itemCodeFromList</exception>
		/// <exception cref="System.ArgumentException">
		/// itemCodeFromList
		/// or
		/// idCatalog
		/// or
		/// idItemLinkType
		/// </exception>
		public static Dictionary<string, Tuple<int, decimal, string, int, int, decimal>[]> Execute(List<string> itemCodeFromList, int idCatalog, int idItemLinkType)
        {
            if (itemCodeFromList == null) throw new ArgumentNullException("itemCodeFromList");
            // The list checks come first, so a null list gives ArgumentNullException before
            // idCatalog or idItemLinkType are looked at.
            if (itemCodeFromList.Count == 0) throw new ArgumentException("itemCodeFromList");
            if (idCatalog == int.MinValue) throw new ArgumentException("idCatalog");
            if (idItemLinkType == int.MinValue) throw new ArgumentException("idItemLinkType");

            // DataPortalExecute only fills ResultXml, and parsing happens here on the caller's
            // side. Result is therefore empty on the returned object until it is assigned below.
            ItemsLinkRatesSelect result = DataPortal.Execute<ItemsLinkRatesSelect>(new ItemsLinkRatesSelect(itemCodeFromList, idCatalog, idItemLinkType));

			// Throws if ResultXml is null or not valid XML.
			XDocument itemsLinksDoc = XDocument.Parse(result.ResultXml);

            // Amounts are parsed with the invariant culture, so "12.50" reads the same on any
            // machine. GroupBy makes the keys unique, so ToDictionary cannot hit a duplicate key.
            // Each array keeps the document order. For example, rates with ItemCodeFrom values A,
            // A and B give {A: [r1, r2], B: [r3]}. Codes are compared by case-sensitive string
            // equality. A missing child element throws.
            result.Result = itemsLinksDoc.Root.Descendants("ItemLinkRate").Select(itemLinkRate =>
                    new Tuple<String, Tuple<int, decimal, String, int, int, decimal>>(
                    itemLinkRate.Element("ItemCodeFrom").Value,
                    new Tuple<int, decimal, String, int, int, decimal>
                    (
                        int.Parse(itemLinkRate.Element("IDItemFrom").Value),
                        decimal.Parse(itemLinkRate.Element("AmountFrom").Value, CultureInfo.InvariantCulture),
                        itemLinkRate.Element("ItemCodeTo").Value,
                        int.Parse(itemLinkRate.Element("IDItemTo").Value),
                        int.Parse(itemLinkRate.Element("IDItemToType").Value),
                        decimal.Parse(itemLinkRate.Element("AmountTo").Value, CultureInfo.InvariantCulture)
                    ))
                ).GroupBy(p => p.Item1).ToDictionary(p => p.Key, l => l.Select(m => m.Item2).ToArray());

            // A code with no rate rows in the XML has no key, so callers should use TryGetValue
            // rather than the indexer.
            return result.Result;
        }

        /// <summary>
		/// Asynchronously executes the specified item code from list.
		/// </summary>
		/// <param name="itemCodeFromList">The item code from list.</param>
		/// <param name="idCatalog">The id catalog.</param>
		/// <param name="idItemLinkType">Type of the id item link.</param>
		/// <returns>
		/// Items link rates select.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">itemCodeFromList</exception>
		/// <exception cref="System.ArgumentException">
		/// itemCodeFromList
		/// or
		/// idCatalog
		/// or
		/// idItemLinkType
		/// </exception>
		public static async Task<Dictionary<string, Tuple<int, decimal, string, int, int, decimal>[]>> ExecuteAsync(List<string> itemCodeFromList, int idCatalog, int idItemLinkType)
        {
            if (itemCodeFromList == null) throw new ArgumentNullException("itemCodeFromList");
            if (itemCodeFromList.Count == 0) throw new ArgumentException("itemCodeFromList");
            if (idCatalog == int.MinValue) throw new ArgumentException("idCatalog");
            if (idItemLinkType == int.MinValue) throw new ArgumentException("idItemLinkType");
                        
            // The parsing below must stay the same as in Execute. Both build Result the same way.
            ItemsLinkRatesSelect result = await DataPortal.ExecuteAsync<ItemsLinkRatesSelect>(new ItemsLinkRatesSelect(itemCodeFromList, idCatalog, idItemLinkType));
            
            XDocument itemsLinksDoc = XDocument.Parse(result.ResultXml);

            // Same grouping and culture rules as the synchronous path: keys are unique per
            // ItemCodeFrom and rows stay in document order.
            result.Result = itemsLinksDoc.Root.Descendants("ItemLinkRate").Select(itemLinkRate =>
                    new Tuple<String, Tuple<int, decimal, String, int, int, decimal>>(
                    itemLinkRate.Element("ItemCodeFrom").Value,
                    new Tuple<int, decimal, String, int, int, decimal>
                    (
                        int.Parse(itemLinkRate.Element("IDItemFrom").Value),
                        decimal.Parse(itemLinkRate.Element("AmountFrom").Value, CultureInfo.InvariantCulture),
                        itemLinkRate.Element("ItemCodeTo").Value,
                        int.Parse(itemLinkRate.Element("IDItemTo").Value),
                        int.Parse(itemLinkRate.Element("IDItemToType").Value),
                        decimal.Parse(itemLinkRate.Element("AmountTo").Value, CultureInfo.InvariantCulture)
                    ))
                ).GroupBy(p => p.Item1).ToDictionary(p => p.Key, l => l.Select(m => m.Item2).ToArray());
            
            return result.Result;
        }

        /// <summary>
        /// The list is kept by reference until the portal serializes the command.
        /// </summary>
        private ItemsLinkRatesSelect(List<string> itemCodeFromList, int idCatalog, int idItemLinkType)
        {
            this.ItemCodeFromList = itemCodeFromList;
            this.IDCatalog = idCatalog;
            this.IDItemLinkType = idItemLinkType;
        }

        #region Constructor

        private ItemsLinkRatesSelect()
        { }

        private ItemsLinkRatesSelect(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        /// <summary>
        /// Called when [data portal execute].
        /// </summary>
        protected override void DataPortalExecute()
        {
            DataMap data = new DataMap(3);

            data.Add("ItemCodeFromTable", this.ItemCodeFromList);
            data.Add("IDCatalog", this.IDCatalog);
            data.Add("IDItemLinkType", this.IDItemLinkType);
            // The stored procedure returns its rows as one XML string in this output.
            data.Add((DataMapping)("Result", typeof(String)), null);

			ServiceProvider.GetService<IPersister>().Execute("pItem_ItemLinkRate_S", data, -1, true);
            // Stored unparsed. Execute and ExecuteAsync turn it into Result.
            this.ResultXml = (string)data["Result"];
        }
    }
}
