using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Services;
namespace VELVITO.Library.Item
{  
    /// <summary>
	/// Exists item link.
	/// </summary>
	[Serializable]
    public sealed class ItemLinkExists : CommandBase<ItemLinkExists>
    {
        /// <summary>
		/// Determines whether [can execute command].
		/// </summary>
		/// <returns>
		///   <c>true</c> if [can execute command]; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanExecuteCommand()
        {
            return true;
        }

        private static readonly IPropertyInfo<List<int>> IDItemToTableProperty = RegisterProperty<List<int>>(p => p.IDItemToTable);
		/// <summary>
		/// Gets the id item to table.
		/// </summary>
		/// <value>
		/// The id item to table.
		/// </value>
		public List<int> IDItemToTable
        {
            get { return ReadProperty<List<int>>(IDItemToTableProperty); }
            private set { LoadProperty<List<int>>(IDItemToTableProperty, value); }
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

        private static readonly IPropertyInfo<ItemLinkData> ResultProperty = RegisterProperty<ItemLinkData>(p => p.Result);
		/// <summary>
		/// Gets the result.
		/// </summary>
		/// <value>
		/// The result.
		/// </value>
		public ItemLinkData Result
        {
            get { return ReadProperty<ItemLinkData>(ResultProperty); }
            private set { LoadProperty<ItemLinkData>(ResultProperty, value); }
        }

        /// <summary>
		///  Asynchronously executes the specified id item to table.
		/// </summary>
		/// <param name="idItemToTable">The id item to table.</param>
		/// <param name="idItemLinkType">Type of the id item link.</param>
		/// <returns>
		/// A task returning item link data
		/// </returns>
		/// <exception cref="System.ArgumentNullException">
		/// idItemToTable is null or empty
		/// or
		/// idItemLinkType is not set
		/// </exception>
		public static async Task<ItemLinkData> ExecuteAsync(List<int> idItemToTable, int idItemLinkType)
        {
            // An empty list is rejected with ArgumentNullException, just like null.
            // ItemsLinksSelect throws ArgumentException for the empty case instead.
            if (idItemToTable == null || idItemToTable.Count == 0) throw new ArgumentNullException("idItemToTable");
            // int.MinValue marks "not set" throughout this library, so it cannot be sent as a real
            // link type.
            if (idItemLinkType == int.MinValue) throw new ArgumentNullException("idItemLinkType");

            // Only the Result is returned. The command object is dropped once it comes back from
            // the portal.
            return (await DataPortal.ExecuteAsync<ItemLinkExists>(new ItemLinkExists(idItemToTable, idItemLinkType))).Result;
        }

        /// <summary>
		/// Executes the specified id item to table.
		/// </summary>
		/// <param name="idItemToTable">The id item to table.</param>
		/// <param name="idItemLinkType">Type of the id item link.</param>
		/// <returns>
		/// item link data
		/// </returns>
		/// <exception cref="System.ArgumentNullException">
		/// idItemToTable
		/// or
		/// idItemLinkType
		/// </exception>
		public static ItemLinkData Execute(List<int> idItemToTable, int idItemLinkType)
        {
            // These checks match ExecuteAsync so that both entry points reject the same input
            // before any portal call.
            if (idItemToTable == null || idItemToTable.Count == 0) throw new ArgumentNullException("idItemToTable");
            if (idItemLinkType == int.MinValue) throw new ArgumentNullException("idItemLinkType");

            return DataPortal.Execute<ItemLinkExists>(new ItemLinkExists(idItemToTable, idItemLinkType)).Result;
        }

        /// <summary>
        /// The list is stored by reference. Changes the caller makes before the portal serializes
        /// the command would be sent along.
        /// </summary>
        private ItemLinkExists(List<int> idItemToTable, int idItemLinkType)
        {
            this.IDItemToTable = idItemToTable;
            this.IDItemLinkType = idItemLinkType;
        }

        #region Constructor

        private ItemLinkExists()
        { }

        private ItemLinkExists(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        /// <summary>
		/// Called when [data portal execute].
		/// </summary>
		protected override void DataPortalExecute()
        {
            // Sized for the six entries below: two inputs and four outputs.
            DataMap data = new DataMap(6);

            data.Add("IDItemToTable", this.IDItemToTable);
            data.Add("IDItemLinkType", this.IDItemLinkType);
            // These four entries are registered with a type and a null value so the persister can
            // treat them as outputs of pItem_ItemLink_Exists.
            data.Add((DataMapping)("IDItem", typeof(int)), null);
            data.Add((DataMapping)("IDCatalog", typeof(int)), null);
            data.Add((DataMapping)("Code", typeof(string)), null);
            data.Add((DataMapping)("Name", typeof(string)), null);

            ServiceProvider.GetService<IPersister>().Execute("pItem_ItemLink_Exists", data, -1, true);
            // Defaults used when an output comes back null: int.MinValue for ids and the empty
            // string for text.
            int idItem = int.MinValue;
            int idCatalog = int.MinValue;
            string code = string.Empty;
            string name = string.Empty;
            if (data["IDItem"] != null) idItem = (int)data["IDItem"];
            if (data["IDCatalog"] != null) idCatalog = (int)data["IDCatalog"];
            if (data["Code"] != null) code = data["Code"].ToString();
            if (data["Name"] != null) name = data["Name"].ToString();
            // Result is never null. When no output values are set it holds the defaults, IDItem
            // and IDCatalog equal to int.MinValue, and callers must check for that.
            this.Result = new ItemLinkData(idItem, idCatalog, code, name);
        }        
    }
}
