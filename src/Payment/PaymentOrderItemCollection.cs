/*
 * Holds the items of one payment order and loads, adds and saves them together. When already
 * running on the server, the static factories build the list directly. Otherwise they hand a
 * Criteria carrying the order ID to the DataPortal, which ends in DataPortalCreate or
 * DataPortalFetch. Fetching runs pPaymentOrderItem_S and turns each row into an item through
 * PaymentOrderItem.Get. Saving goes through DataPortalUpdate, which deletes removed items and
 * updates the rest inside one transaction. The parent order ID lives in a plain field that
 * OnGetState and OnSetState carry across serialization.
 */
namespace VELVITO.Library.Payment
{
    using AvalancheX;
    using BRATEREX.Library.Properties;
    using System;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using BRATEREX;
    using AvalancheX.Security;
    using AvalancheX.Validation;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using AvalancheX.Business;
    using AvalancheX.Data;
    using AvalancheX.Services;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Serialization;
    using AvalancheX.Transport;
    using AvalancheX.Transport.Client;

    [Serializable]
    [RunLocal]
    public sealed class PaymentOrderItemCollection : BusinessListBase<PaymentOrderItemCollection, PaymentOrderItem>
    {
        #region Parent Properties
        /// <summary>
        /// Starts at int.MinValue until Create or Fetch copies the ID from the criteria.
        /// </summary>
        private int _idPaymentOrder = int.MinValue;
        public int IDPaymentOrder
        {
            get => _idPaymentOrder;
            internal set
            {
                // Only a real change walks the list, copying the new ID into each item so every
                // item stays tied to the same order.
                if (_idPaymentOrder != value)
                {
                    _idPaymentOrder = value;
                    foreach (var objPaymentOrderItem in this) objPaymentOrderItem.IDPaymentOrder = _idPaymentOrder;
                }
            }
        }
        #endregion Parent Properties

        #region Business Methods
        public PaymentOrderItem AddNew()
        {
            // The item takes the order ID held at this moment. An ID set later still reaches it
            // through the IDPaymentOrder setter.
            var objPaymentOrderItem = PaymentOrderItem.New(_idPaymentOrder);
            Add(objPaymentOrderItem);
            return objPaymentOrderItem;
        }
        #endregion

        #region Factory
        public static PaymentOrderItemCollection New(int idPaymentOrder) => New(new Criteria(idPaymentOrder));
        private static PaymentOrderItemCollection New(Criteria criteria)
        {
            // On the server the list is built in place. Elsewhere the request goes through the
            // DataPortal, which ends in DataPortalCreate with the same criteria.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var returnValue = new PaymentOrderItemCollection();
                returnValue.Create(criteria);
                return returnValue;
            }
            else
            {
                return DataPortal.Create<PaymentOrderItemCollection>(criteria);
            }
        }
        /// <summary>
        /// Callback form: the fetch is started through the DataPortal and the loaded list arrives
        /// through the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PaymentOrderItemCollection>> callback, int idPaymentOrder)
        {
            DataPortal.BeginFetch<PaymentOrderItemCollection>(new Criteria(idPaymentOrder), callback);
        }
        public static PaymentOrderItemCollection Get(int idPaymentOrder) => Get(new Criteria(idPaymentOrder));
        private static PaymentOrderItemCollection Get(Criteria criteria)
        {
            // Same split as New. Here the server path fills the list from the database, and the
            // DataPortal path ends in DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var returnValue = new PaymentOrderItemCollection();
                returnValue.Fetch(criteria);
                return returnValue;
            }
            else
            {
                return DataPortal.Fetch<PaymentOrderItemCollection>(criteria);
            }
        }
        /// <summary>
        /// Unlike Get, this always goes through the DataPortal, even when already running on the
        /// server.
        /// </summary>
        public static Task<PaymentOrderItemCollection> GetAsync(int idPaymentOrder)
            => DataPortal.FetchAsync<PaymentOrderItemCollection>(new Criteria(idPaymentOrder));
        #endregion

        #region Constructors
        private PaymentOrderItemCollection()
        {
            /* Require use of factory methods */
        }
        private PaymentOrderItemCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            /* do nothing - deserialization constructor*/
        }
        #endregion

        #region Data Access

        /// <summary>
        /// _idPaymentOrder is a plain field, not a registered property. It is written here and read
        /// back in OnSetState under the same key; without this, a deserialized list would lose its
        /// order ID.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idPaymentOrder", _idPaymentOrder);
        }
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            _idPaymentOrder = info.GetValue<int>("_idPaymentOrder");
        }
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder);
            public int IDPaymentOrder
            {
                get => ReadProperty(IDPaymentOrderProperty);
                private set => LoadProperty(IDPaymentOrderProperty, value);
            }
            public Criteria(int idPaymentOrder) => IDPaymentOrder = idPaymentOrder;
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { /* do nothing - deserialization constructor*/ }
        }
        private void Create(Criteria criteria)
        {
            _idPaymentOrder = criteria.IDPaymentOrder;
        }
        private void Fetch(Criteria criteria)
        {
            _idPaymentOrder = criteria.IDPaymentOrder;
            // PaymentOrderItem.Get turns each returned row into an item and marks it as already
            // stored.
            Fetch("pPaymentOrderItem_S", criteria, PaymentOrderItem.Get);
        }
        internal void Update()
        {
            using (CollectionChangedBatch())
            {
                // Removed items are deleted first, and the deleted list is then cleared so a later
                // save does not delete them again.
                foreach (var objPaymentOrderItem in DeletedList) objPaymentOrderItem.DeleteSelf();
                DeletedList.Clear();
                // Each remaining item decides for itself whether to write; clean items return at
                // once.
                foreach (var objPaymentOrderItem in this) objPaymentOrderItem.Update();
            }
        }
        protected override void DataPortalCreate(object criteria) => Create((Criteria)criteria);

        protected override void DataPortalFetch(object criteria) => Fetch((Criteria)criteria);
        /// <summary>
        /// Items taken out of the list are deleted; the items still in it are saved.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // Complete is only called once every delete and update has finished without throwing.
            using (var tran = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                tran.Complete();
            }
        }
        #endregion
    }
}
