using System;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Services;
using System.Runtime.Serialization;
using VELVITO.Library.Doc;
using VELVITO.Library.PriceList;
using VELVITO.Library.Store;

namespace VELVITO.Library.Sale
{
    /// <summary>Business object use to save the block amounts on stock.</summary>
    [Serializable]
    public sealed class OrderOutFlowRestStore : AvalancheX.CommandBase<OrderOutFlowRestStore>
    {
        /// <summary>
        /// The command carries the flow, store, unit and both quantities to the server. It brings
        /// back the quantities the stored procedure actually recorded.
        /// </summary>
        private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        /// <summary>The ID flow as <see cref="int" />.</summary>
        public int IDFlow
        {
            get { return ReadProperty<int>(IDFlowProperty); }
            private set { LoadProperty<int>(IDFlowProperty, value); }
        }

        private static IPropertyInfo<int> IDFlowParentProperty = RegisterProperty<int>(p => p.IDFlowParent);
        /// <summary>The ID flow parent as <see cref="int" />.</summary>
        public int IDFlowParent
        {
            get { return ReadProperty<int>(IDFlowParentProperty); }
            private set { LoadProperty<int>(IDFlowParentProperty, value); }
        }

        private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore);
        /// <summary>The ID store as <see cref="int" />.</summary>
        public int IDStore
        {
            get { return ReadProperty<int>(IDStoreProperty); }
            private set { LoadProperty<int>(IDStoreProperty, value); }
        }

        private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);
        /// <summary>The ID unit as <see cref="int" />.</summary>
        public int IDUnit
        {
            get { return ReadProperty<int>(IDUnitProperty); }
            private set { LoadProperty<int>(IDUnitProperty, value); }
        }

        private static IPropertyInfo<decimal> AmountBlockProperty = RegisterProperty<decimal>(p => p.AmountBlock);
        /// <summary>The amount blocked on store as <see cref="decimal" />.</summary>
        public decimal AmountBlock
        {
            get { return ReadProperty<decimal>(AmountBlockProperty); }
            private set { LoadProperty<decimal>(AmountBlockProperty, value); }
        }

        private static IPropertyInfo<decimal> AmountBackorderProperty = RegisterProperty<decimal>(p => p.AmountBackorder);
        /// <summary>The amount blocked on store as <see cref="decimal" />.</summary>
        public decimal AmountBackorder
        {
            get { return ReadProperty<decimal>(AmountBackorderProperty); }
            private set { LoadProperty<decimal>(AmountBackorderProperty, value); }
        }

        /// <summary>Executes this command.</summary>
        /// <param name="idFlow">The ID flow as <see cref="int" />.</param>
        /// <param name="idStore">The ID store as <see cref="int" />.</param>
        /// <param name="idUnit">The ID unit as <see cref="int" />.</param>
        /// <param name="amountBlock">The amount to block on store as <see cref="decimal" />.</param>
        /// <param name="amountBackorder">The amount to block on store as <see cref="decimal" />.</param>
        /// <param name="amountBlockNew">The new amount that is blocked on store as <see cref="decimal" />.</param>
        /// <param name="amountBackorderNew">The new amount that is blocked on store as <see cref="decimal" />.</param>
        /// <param name="idFlowParent">The ID flow parent as <see cref="int" />.</param>
        public static void Execute(int idFlow, int idStore, int idUnit, decimal amountBlock, decimal amountBackorder, out decimal amountBlockNew, out decimal amountBackorderNew, int idFlowParent = int.MinValue)
        {
            // The out values must be assigned before the portal call because C# requires it. The
            // portal's result then overwrites them.
            amountBlockNew = new decimal();
            amountBackorderNew = new decimal();
            OrderOutFlowRestStore command = new OrderOutFlowRestStore(idFlow, idStore, idUnit, amountBlock, amountBackorder, idFlowParent);
            // The portal returns a new instance holding the server's results, so the variable is
            // replaced with it.
            command = DataPortal.Execute<OrderOutFlowRestStore>(command);
            amountBlockNew = command.AmountBlock;
            amountBackorderNew = command.AmountBackorder;
        }

        /// <summary>Create new instance of the class <see cref="OrderOutFlowRestStore" />.</summary>
        /// <param name="idFlow">The ID flow as <see cref="int" />.</param>
        /// <param name="idStore">The ID store as <see cref="int" />.</param>
        /// <param name="idUnit">The ID unit as <see cref="int" />.</param>
        /// <param name="amountBlock">The amount to block on store as <see cref="decimal" />.</param>
        /// <param name="amountBackorder">The amount to block on store as <see cref="decimal" />.</param>
        /// <param name="idFlowParent">The ID flow parent as <see cref="int" />.</param>
        private OrderOutFlowRestStore(int idFlow, int idStore, int idUnit, decimal amountBlock, decimal amountBackorder, int idFlowParent)
        {
            // int.MinValue and decimal.MinValue mean "not set". Every required value is rejected
            // here, before any round trip to the server.
            if (idFlow == int.MinValue) { throw new ArgumentException("idFlow"); }
            if (idStore == int.MinValue) { throw new ArgumentException("idStore"); }
            if (idUnit == int.MinValue) { throw new ArgumentException("idUnit"); }
            if (amountBlock == decimal.MinValue) { throw new ArgumentException("amountBlock"); }
            if (amountBackorder == decimal.MinValue) { throw new ArgumentException("amountBackorder"); }

            this.IDFlow = idFlow;
            // IDFlowParent may stay int.MinValue, because it is optional. Execute sends it only
            // when it is set.
            this.IDFlowParent = idFlowParent;
            this.IDStore = idStore;
            this.IDUnit = idUnit;
            this.AmountBlock = amountBlock;
            this.AmountBackorder = amountBackorder;
        }

        /// <summary>Create instance of the class <see cref="OrderOutFlowRestStore" />. </summary>
        private OrderOutFlowRestStore()
        { /* Required by Avalanche */ }

        /// <summary>Creates a new instance of <see cref="OrderOutFlowRestStore" />.</summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private OrderOutFlowRestStore(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Required for serialization */ }

        private void Execute()
        {
            IPersister persister = ServiceProvider.GetService<IPersister>();
            // Both amounts are in/out parameters with 16 digits of precision and a scale of 5. A
            // field with no loaded value is sent as null instead of zero.
            var p = new DataMap()
            {
                { "IDFlow", IDFlow },
                { "IDStore", IDStore },
                { "IDUnit", IDUnit },
                { ("AmountBlock", new OutputMapping(typeof(decimal), 16, 5)), (FieldManager.FieldHasValue(AmountBlockProperty) ? AmountBlock : (decimal?)null) },
                { ("AmountBackorder", new OutputMapping(typeof(decimal), 16, 5)), (FieldManager.FieldHasValue(AmountBackorderProperty) ? AmountBackorder : (decimal?)null) },
                { "SkipStateCheck", 1 },
            };
            if (IDFlowParent != int.MinValue) { p.Add("IDFlowParent", IDFlowParent); }

            persister.Execute("pOrderOutFlowRestStore_IU", p);
            // The amounts are read back from the output parameters. The casts throw if the
            // procedure returns null for either one.
            AmountBlock = (decimal)p["AmountBlock"];
            AmountBackorder = (decimal)p["AmountBackorder"];
        }

        /// <summary> Override this method to allow checks.</summary>
        protected override void DataPortalExecute()
        {
            this.Execute();
        }
    }
}
