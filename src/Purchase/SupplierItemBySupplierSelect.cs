/*
 * Looks up a supplier's catalog and hierarchy entry through a stored procedure. The mediator is
 * optional. Execute and ExecuteAsync each build a command that holds the supplier and mediator IDs
 * and pass it through DataPortal. DataPortal runs DataPortalExecute, which sends the inputs and
 * the current owner to the procedure and loads the output parameters into the command's
 * properties. The static method then copies those properties into an immutable
 * SupplierItemBySupplierSelectResult, and HasResult on that result decides whether a usable
 * hierarchy came back.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Purchase
{
	[Serializable()]
	public sealed class SupplierItemBySupplierSelect : CommandBase<SupplierItemBySupplierSelect>
	{
		#region Factory Methods

		/// <summary>
		/// Returns true unconditionally, so no caller is ever refused.
		/// </summary>
		public static bool CanExecuteCommand()
		{
			return true;
		}

		#endregion

		#region Business Methods

        /// <summary>
        /// Private like the other constructors, so outside code can obtain a command only through
        /// Execute or ExecuteAsync.
        /// </summary>
        private SupplierItemBySupplierSelect() { }

        /// <summary>
        /// An idMediator of int.MinValue means no mediator, and DataPortalExecute then leaves that
        /// parameter out of the procedure call.
        /// </summary>
        private SupplierItemBySupplierSelect(int idSupplier, int idMediator)
        {
            IDSupplier = idSupplier;
            IDMediator = idMediator;
        }

		/// <summary>
		/// IDSupplier and IDMediator are the command's inputs; the remaining properties are outputs
		/// written only by DataPortalExecute.
		/// </summary>
		private static readonly IPropertyInfo<int> IDSupplierProperty = RegisterProperty<int>(p => p.IDSupplier);
		public int IDSupplier
		{
			get { return ReadProperty(IDSupplierProperty); }
			private set { LoadProperty(IDSupplierProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDMediatorProperty = RegisterProperty<int>(p => p.IDMediator);
		public int IDMediator
		{
			get { return ReadProperty(IDMediatorProperty); }
			private set { LoadProperty(IDMediatorProperty, value); }
		}

		/// <summary>
		/// Stays 0 when the procedure returns no int, so a caller comparing catalogs sees a
		/// mismatch unless it asked about catalog 0.
		/// </summary>
		private static readonly IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);
		public int IDCatalog
		{
			get { return ReadProperty(IDCatalogProperty); }
			private set { LoadProperty(IDCatalogProperty, value); }
		}

		/// <summary>
		/// Set to int.MinValue before the procedure's outputs are read, so int.MinValue here means
		/// the procedure gave no hierarchy type.
		/// </summary>
		private static readonly IPropertyInfo<int> IDHierarchyTypeProperty = RegisterProperty<int>(p => p.IDHierarchyType);
		public int IDHierarchyType
		{
			get { return ReadProperty(IDHierarchyTypeProperty); }
			private set { LoadProperty(IDHierarchyTypeProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDHierarchyProperty = RegisterProperty<int>(p => p.IDHierarchy);
		public int IDHierarchy
		{
			get { return ReadProperty(IDHierarchyProperty); }
			private set { LoadProperty(IDHierarchyProperty, value); }
		}

		private static readonly IPropertyInfo<string> HierarchyCodeProperty = RegisterProperty<string>(p => p.HierarchyCode);
		public string HierarchyCode
		{
			get { return ReadProperty(HierarchyCodeProperty); }
			private set { LoadProperty(HierarchyCodeProperty, value); }
		}

		private static readonly IPropertyInfo<string> HierarchyNameProperty = RegisterProperty<string>(p => p.HierarchyName);
		public string HierarchyName
		{
			get { return ReadProperty(HierarchyNameProperty); }
			private set { LoadProperty(HierarchyNameProperty, value); }
		}

		#endregion

        #region Commands

        /// <summary>
        /// Plain snapshot of the command's outputs handed back to callers, with no framework
        /// property plumbing.
        /// </summary>
        [Serializable()]
        public sealed class SupplierItemBySupplierSelectResult
        {
            public int IDCatalog { get; private set; }
            public int IDHierarchyType { get; private set; }
            public int IDHierarchy { get; private set; }
            public string HierarchyCode { get; private set; }
            public string HierarchyName { get; private set; }

            public SupplierItemBySupplierSelectResult(int idCatalog, int idHierarchyType, int idHierarchy, string hierarchyCode, string hierarchyName)
            {
                IDCatalog = idCatalog;
                IDHierarchyType = idHierarchyType;
                IDHierarchy = idHierarchy;
                HierarchyCode = hierarchyCode;
                HierarchyName = hierarchyName;
            }

            /// <summary>
            /// True only when the returned catalog equals the one asked about and both hierarchy
            /// IDs were filled. For example, with IDCatalog 5, IDHierarchyType 2 and IDHierarchy
            /// int.MinValue, HasResult(5) is false, and HasResult(7) is false whatever the
            /// hierarchy IDs are.
            /// </summary>
            public bool HasResult(int idCatalog) => IDCatalog == idCatalog &&
                                                    IDHierarchyType != int.MinValue &&
                                                    IDHierarchy != int.MinValue;
        }

        /// <summary>
        /// DataPortal.Execute returns the command after it has run, so the variable is reassigned
        /// before the outputs are read from it.
        /// </summary>
        public static SupplierItemBySupplierSelectResult Execute(int idSupplier, int idMediator = int.MinValue)
        {
            var command = new SupplierItemBySupplierSelect(idSupplier, idMediator);
            command = DataPortal.Execute(command);
            return new SupplierItemBySupplierSelectResult(command.IDCatalog, command.IDHierarchyType, command.IDHierarchy, command.HierarchyCode, command.HierarchyName);
        }

		/// <summary>
		/// Same flow as Execute, except that the data portal call is awaited.
		/// </summary>
		public static async Task<SupplierItemBySupplierSelectResult> ExecuteAsync(int idSupplier, int idMediator = int.MinValue)
		{
            var command = new SupplierItemBySupplierSelect(idSupplier, idMediator);
            command = await DataPortal.ExecuteAsync(command);
            return new SupplierItemBySupplierSelectResult(command.IDCatalog, command.IDHierarchyType, command.IDHierarchy, command.HierarchyCode, command.HierarchyName);
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Deserialization constructor that lets the command travel through the data portal.
        /// </summary>
        private SupplierItemBySupplierSelect(SerializationInfo info, StreamingContext context) : base(info, context) { }

		protected override void DataPortalExecute()
		{
			// A capacity of 8 covers two inputs, five typed outputs declared with null values, and
			// the optional mediator. The outputs are named with their expected type so the
			// procedure's results can be read back from the same map.
			var dataMap = new DataMap(8)
			{
                { "IDSupplier", IDSupplier },
                { "IDOwner", ApplicationContext.User.Identity.IDOwner },
                { new ValueTuple<string, Type>("IDCatalog", typeof(int)), null },
                { new ValueTuple<string, Type>("IDHierarchyType", typeof(int)), null },
                { new ValueTuple<string, Type>("IDHierarchy", typeof(int)), null },
                { new ValueTuple<string, Type>("HierarchyCode", typeof(string)), null },
                { new ValueTuple<string, Type>("HierarchyName", typeof(string)), null }
            };

            // The mediator parameter is sent only when a real value was supplied, so the
            // procedure's own handling of a missing mediator applies otherwise.
            if (IDMediator != int.MinValue)
            {
                dataMap.Add("IDMediator", IDMediator);
            }

            var persister = ServiceProvider.GetService<IPersister>();
            // After this call the map holds the procedure's output values under the names declared
            // above, and the checks below read them back by those names.
            persister.Execute("pSupplierItem_BySupplier_S", dataMap, -1, true);

            // Outputs that come back null or as another type are skipped, leaving the hierarchy IDs
            // at int.MinValue and the others at their default (0 for ints, null for strings).
            IDHierarchyType = int.MinValue;
            IDHierarchy = int.MinValue;
            // The type check also rejects values of other types, such as a long, so a mismatched
            // output leaves the property at its preset value instead of throwing on the cast.
            if (dataMap["IDCatalog"] != null && dataMap["IDCatalog"] is int) IDCatalog = (int)dataMap["IDCatalog"];
            if (dataMap["IDHierarchyType"] != null && dataMap["IDHierarchyType"] is int) IDHierarchyType = (int)dataMap["IDHierarchyType"];
            if (dataMap["IDHierarchy"] != null && dataMap["IDHierarchy"] is int) IDHierarchy = (int)dataMap["IDHierarchy"];
            if (dataMap["HierarchyCode"] != null && dataMap["HierarchyCode"] is string) HierarchyCode = dataMap["HierarchyCode"].ToString();
            if (dataMap["HierarchyName"] != null && dataMap["HierarchyName"] is string) HierarchyName = dataMap["HierarchyName"].ToString();
        }

		#endregion
	}
}
