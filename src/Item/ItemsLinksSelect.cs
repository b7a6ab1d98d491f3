using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Services;
namespace VELVITO.Library.Item
{  
    /// <summary>
	/// Items links select.
	/// </summary>
	[Serializable]
    public sealed class ItemsLinksSelect : CommandBase<ItemsLinksSelect>
    {
        private static readonly IPropertyInfo<List<int>> IDItemsFromProperty = RegisterProperty<List<int>>(p => p.IDItemsFrom);
		/// <summary>
		/// Gets from the id items.
		/// </summary>
		/// <value>
		/// From the id items.
		/// </value>
		public List<int> IDItemsFrom
        {
            get { return ReadProperty<List<int>>(IDItemsFromProperty); }
            private set { LoadProperty<List<int>>(IDItemsFromProperty, value); }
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

        private static readonly IPropertyInfo<List<Tuple<int, int, int, int>>> ResultProperty = RegisterProperty<List<Tuple<int, int, int, int>>>(p => p.Result);

		/// <summary>
		/// Gets Select Item Links.
		/// </summary>
		/// <value>
		/// The result.
		/// </value>
		public List<Tuple<int,int,int,int>> Result
        {
             get { return ReadProperty<List<Tuple<int,int,int,int>>>(ResultProperty); }
             private set { LoadProperty<List<Tuple<int,int,int,int>>>(ResultProperty, value); }
        }

        /// <summary>
		/// Executes the specified id items from.
		/// </summary>
		/// <param name="idItemsFrom">From the id items.</param>
		/// <param name="idItemLinkType">Type of the id item link.</param>
		/// <returns>
		/// items links list
		/// </returns>
		/// <exception cref="ArgumentNullException">idItemsFrom</exception>
		/// <exception cref="ArgumentException">
		/// idItemsFrom
		/// or
		/// idItemLinkType
		/// </exception>
		public static List<Tuple<int,int,int,int>> Execute(List<int> idItemsFrom, int idItemLinkType)
        {
            if (idItemsFrom == null) throw new ArgumentNullException("idItemsFrom");
            // Null and empty are told apart by exception type: ArgumentNullException for null,
            // ArgumentException for an empty list.
            if (idItemsFrom.Count == 0) throw new ArgumentException("idItemsFrom");
            // int.MinValue is the "not set" value, so it is refused here rather than sent to the
            // stored procedure.
            if (idItemLinkType == int.MinValue) throw new ArgumentException("idItemLinkType");

            return DataPortal.Execute<ItemsLinksSelect>(new ItemsLinksSelect(idItemsFrom, idItemLinkType)).Result;
        }

        /// <summary>
        /// Asynchronously, Executes the specified id items from.
        /// </summary>
        /// <param name="idItemsFrom">From the id items.</param>
        /// <param name="idItemLinkType">Type of the id item link.</param>
        /// <returns>
        /// items links list
        /// </returns>
        /// <exception cref="ArgumentNullException">idItemsFrom</exception>
        /// <exception cref="ArgumentException">
		/// idItemsFrom
		/// or
		/// idItemLinkType
        /// </exception>
        public static async Task<List<Tuple<int,int,int,int>>> ExecuteAsync(List<int> idItemsFrom, int idItemLinkType)
        {
            if (idItemsFrom == null) throw new ArgumentNullException("idItemsFrom");
            if (idItemsFrom.Count == 0) throw new ArgumentException("idItemsFrom");
            if (idItemLinkType == int.MinValue) throw new ArgumentException("idItemLinkType");

            // Only the parsed Result list crosses back to the caller.
            return (await DataPortal.ExecuteAsync<ItemsLinksSelect>(new ItemsLinksSelect(idItemsFrom, idItemLinkType))).Result;
        }

        #region Constructor

        private ItemsLinksSelect()
        { }

		private ItemsLinksSelect(List<int> idItemsFrom, int idItemLinkType)
		{
            this.IDItemsFrom = idItemsFrom;
            this.IDItemLinkType = idItemLinkType;
		}

        #endregion

        /// <summary>
        /// Called when [data portal execute].
        /// </summary>
        protected override void DataPortalExecute()
        {
            // Holds the two inputs and the single "Result" output.
            DataMap data = new DataMap(3);

            data.Add("IDItemFromTable", this.IDItemsFrom);
            data.Add("IDItemLinkType", this.IDItemLinkType);
            // The stored procedure returns its rows as one XML string in this output, not as a
            // result set.
            data.Add((DataMapping)("Result", typeof(String)), null);

            ServiceProvider.GetService<IPersister>().Execute("pItem_ItemLink_S", data, -1, true);

            // Throws if the output is null or not well-formed XML, so the procedure must always
            // return a document with a root.
            XDocument itemsLinksDoc = XDocument.Parse((String)data["Result"]);

            // Descendants finds ItemLink elements at any depth under the root. The tuple order is
            // IDItemFrom, IDItemTo, IDItemToType, IDHierarchyRole. A missing IDItemFrom, IDItemTo
            // or IDItemToType element makes the lookup null and throws. A missing IDHierarchyRole
            // becomes int.MinValue. The ints are parsed with the current culture.
            this.Result = itemsLinksDoc.Root.Descendants("ItemLink").Select(itemLink =>
                new Tuple<int, int, int, int>(
                    int.Parse(itemLink.Element("IDItemFrom").Value),
                    int.Parse(itemLink.Element("IDItemTo").Value),
                    int.Parse(itemLink.Element("IDItemToType").Value),
                    itemLink.Element("IDHierarchyRole") == null ? int.MinValue : int.Parse(itemLink.Element("IDHierarchyRole").Value)
                )).ToList<Tuple<int, int, int, int>>();
        }
    }
}
