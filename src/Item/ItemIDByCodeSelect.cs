/*
 * Resolves a batch of item codes to item IDs within one catalog, as a command object run through
 * the data portal. The static Execute and ExecuteAsync wrappers build the command from their
 * arguments, hand it to DataPortal and return only its Result. DataPortalExecute then runs the
 * private Execute, which calls a stored procedure through IPersister and turns each returned row
 * into an ItemIDByCodeSelectResult. The code type is sent only when the caller supplied one.
 */
using System;
using VELVITO.Library.Item;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Services;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System.Linq;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Pobiera pozycje na podstawie ich kodów
    /// </summary>
    [Serializable]
    public sealed class ItemIDByCodeSelect : AvalancheX.CommandBase<ItemIDByCodeSelect>
    {
        #region ID Catalog

        /// <summary>
        /// Catalog to search in, sent to the procedure under the parameter name "IDCatalog".
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);

        public int IDCatalog
        {
            get { return ReadProperty<int>(IDCatalogProperty); }
            private set { LoadProperty(IDCatalogProperty, value); }
        }

        #endregion
        #region Item Codes

        /// <summary>
        /// All codes go into a single "ItemCodeTable" parameter, so one call resolves the whole
        /// batch; Execute replaces this with an empty array once the rows are read.
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string[]> ItemCodeTableProperty = RegisterProperty<string[]>(p => p.ItemCodeTable);

        public string[] ItemCodeTable
        {
            get { return ReadProperty<string[]>(ItemCodeTableProperty); }
            private set { LoadProperty(ItemCodeTableProperty, value); }
        }

        #endregion
        #region ID Code Type

        /// <summary>
        /// int.MinValue means "no code type given"; with that value the "IDItemCodeType" parameter
        /// is left out entirely.
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDItemCodeTypeProperty = RegisterProperty<int>(p => p.IDItemCodeType);

        public int IDItemCodeType
        {
            get { return ReadProperty<int>(IDItemCodeTypeProperty); }
            private set { LoadProperty(IDItemCodeTypeProperty, value); }
        }

        #endregion
        #region Result

        /// <summary>
        /// One entry per row the procedure returns, so its count and order follow those rows, not
        /// the input code array.
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<ItemIDByCodeSelectResult[]> ResultProperty = RegisterProperty<ItemIDByCodeSelectResult[]>(p => p.Result);

        public ItemIDByCodeSelectResult[] Result
        {
            get { return ReadProperty<ItemIDByCodeSelectResult[]>(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        #endregion

        /// <summary>
        /// With the default int.MinValue the code type is omitted; the command object itself is
        /// discarded and only its Result array reaches the caller.
        /// </summary>
        public static async Task<ItemIDByCodeSelectResult[]> ExecuteAsync(int idCatalog, string[] itemCodeTable, int idItemCodeType = int.MinValue)
        {
			return (await DataPortal.ExecuteAsync(new ItemIDByCodeSelect {  IDCatalog = idCatalog, ItemCodeTable = itemCodeTable, IDItemCodeType = idItemCodeType })).Result;
        }
		
		public static ItemIDByCodeSelectResult[] Execute(int idCatalog, string[] itemCodeTable, int idItemCodeType = int.MinValue)
        {
			return DataPortal.Execute(new ItemIDByCodeSelect {  IDCatalog = idCatalog, ItemCodeTable = itemCodeTable, IDItemCodeType = idItemCodeType }).Result;
        }

        #region Constructors

        private ItemIDByCodeSelect() { }
        private ItemIDByCodeSelect(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Execute
	
		/// <summary>
		/// Wykonuje polecenie "ItemIDByCodeSelect"
		/// </summary>
		private void Execute()
		{
			IPersister persister = ServiceProvider.GetService<IPersister>();
			
			// Capacity 3 covers the two fixed parameters plus the optional code type added below.
			DataMap parameters = new DataMap(3)
			{
				["IDCatalog"] = IDCatalog,
				["ItemCodeTable"] = ItemCodeTable,
			};

			if (IDItemCodeType != int.MinValue)
			{
				parameters.Add("IDItemCodeType", IDItemCodeType);
			}
			
			// Only the ItemCode and IDItem columns are mapped from each row; the rows come back as
			// one DataMap each.
			DataMap[] map = persister.Fetch("pItem_IDByCode_S", new DataMapping[] { "ItemCode", "IDItem"}, parameters, -1);
			
			// Clears the input codes after the fetch, so the command that comes back holds an
			// empty code list alongside the results.
			ItemCodeTable = Array.Empty<string>();
			// The casts expect IDItem to be an int and ItemCode a string; a value of another type
			// makes the cast throw.
			Result = map
				.Select(i => new ItemIDByCodeSelectResult((int)i["IDItem"], (string)i["ItemCode"]))
				.ToArray();
		}
		
		#endregion

		/// <summary>
		/// Data portal entry point; both static wrappers reach the private Execute through here.
		/// </summary>
		protected override void DataPortalExecute() { Execute(); }
	}
}
