/*
 * Runs the database procedure pItemDescendantRelated_Fill for one item, carrying only the item
 * identifier. The static Execute and ExecuteAsync methods build the command, and the private
 * Execute builds a one-entry DataMap and hands it to the IPersister service, either directly or
 * through DataPortalExecute when the call goes through the DataPortal.
 */
namespace VELVITO.Library.Item
{
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Services;
    using AvalancheX.Transport.Client;

    [Serializable]
    public sealed class ItemDescendantRelatedFill : CommandBase<ItemDescendantRelatedFill>
    {
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        public int IDItem
        {
            get { return ReadProperty(IDItemProperty); }
            private set { LoadProperty(IDItemProperty, value); }
        }

        public static void Execute(int idItem)
        {
            var cmd = new ItemDescendantRelatedFill(idItem);
            // When the execution location is Client, the procedure runs in this process with no
            // DataPortal round trip. Any other location sends the command through the DataPortal,
            // which then calls DataPortalExecute.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                cmd.Execute();
            }
            else
            {
                cmd = DataPortal.Execute<ItemDescendantRelatedFill>(cmd);
            }
        }

        public static async Task ExecuteAsync(int idItem)
        {
            var cmd = new ItemDescendantRelatedFill(idItem);
            // Unlike Execute, this always goes through the DataPortal, whatever the execution
            // location.
            await DataPortal.ExecuteAsync<ItemDescendantRelatedFill>(cmd);
        }

        private ItemDescendantRelatedFill(int idItem)
        {
            IDItem = idItem;
        }

        #region FACTORY

        private ItemDescendantRelatedFill()
        {
        }

        #endregion FACTORY

        #region SERIALIZATION

        private ItemDescendantRelatedFill(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
        #region SERVER

        private void Execute()
        {
            var persist = ServiceProvider.GetService<IPersister>();
            // The map holds only the IDItem entry, keyed by the name passed to the procedure.
            var map = new DataMap(1)
            {
                {"IDItem", IDItem}
            };
            persist.Execute("pItemDescendantRelated_Fill", map, 120, true);
        }

        #endregion SERVER

        #region SERVER_DATAPORTAL_METHODS

        protected override void DataPortalExecute()
        {
            Execute();
        }

        #endregion SERVER_DATAPORTAL_METHODS
    }
}
