/*
 * Holds all transactions of one payment order and saves them as a unit. Factories either build the
 * collection directly when running on the server or route creation and fetching through the
 * DataPortal, which ends in DataPortalCreate or DataPortalFetch. Fetch loads the rows with the
 * pPaymentOrderTrans_S procedure and maps each one through PaymentOrderTrans.Get. Update first
 * deletes removed children and then saves the remaining ones, and DataPortalUpdate wraps that in a
 * transaction scope. The order id lives in a plain field, which is why OnGetState and OnSetState
 * write and read it.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Payment
{
    [Serializable]
    [RunLocal(DataPortalOperation.None)]
    public sealed class PaymentOrderTransCollection : BusinessListBase<PaymentOrderTransCollection, PaymentOrderTrans>
    {

        #region Properties

        public int IDPaymentOrder
        {
            get { return _idPaymentOrder; }
            internal set
            {
                // Only a changed value triggers the walk over the children, giving each child the
                // same order id; assigning the current value again leaves the children untouched.
                if (_idPaymentOrder != value)
                {
                    _idPaymentOrder = value;
                    // set parent of all child objects
                    foreach (PaymentOrderTrans item in this)
                    {
                        item.IDPaymentOrder = _idPaymentOrder;
                    }
                }
            }
        }

        #endregion

        #region Methods

        // Creates new PaymentOrderTrans object and adds it to collection
        public PaymentOrderTrans AddNew()
        {
            // The child receives the collection's order id at creation. That id is int.MinValue if
            // the collection was not built through Create or Fetch.
            PaymentOrderTrans child = PaymentOrderTrans.New(_idPaymentOrder);
            Add(child);
            return child;
        }

        #endregion

        #region Factory methods

        public static PaymentOrderTransCollection New(int idPaymentOrder)
        {
            return New(new Criteria(idPaymentOrder));
        }

        /// <summary>
        /// On the server the collection is built in-process; elsewhere the DataPortal performs the
        /// creation, which reaches DataPortalCreate.
        /// </summary>
        private static PaymentOrderTransCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PaymentOrderTransCollection savedCollection = new PaymentOrderTransCollection();
                savedCollection.Create(criteria);
                return savedCollection;
            }
            else
            {
                return DataPortal.Create<PaymentOrderTransCollection>(criteria);
            }
        }

        /// <summary>
        /// Asynchronous fetch; the result arrives through the callback instead of a return value.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PaymentOrderTransCollection>> callback, int idPaymentOrder)
        {
            DataPortal.BeginFetch<PaymentOrderTransCollection>(new Criteria(idPaymentOrder), callback);
        }

        public static PaymentOrderTransCollection Get(int idPaymentOrder)
        {
            return Get(new Criteria(idPaymentOrder));
        }

        private static PaymentOrderTransCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PaymentOrderTransCollection savedCollection = new PaymentOrderTransCollection();
                savedCollection.Fetch(criteria);
                return savedCollection;
            }
            else
            {
                return DataPortal.Fetch<PaymentOrderTransCollection>(criteria);
            }
        }

        public static Task<PaymentOrderTransCollection> GetAsync(int idPaymentOrder)
        {
            return DataPortal.FetchAsync<PaymentOrderTransCollection>(new Criteria(idPaymentOrder));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// int.MinValue until Create or Fetch copies the id from Criteria.
        /// </summary>
        private int _idPaymentOrder = int.MinValue;

        PaymentOrderTransCollection()
        {
            // require use of factory methods
        }

        private PaymentOrderTransCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region OnGetState/OnSetState

        /// <summary>
        /// The id is a plain field rather than a registered property, so it is stored here and
        /// restored in OnSetState under the same key "_idPaymentOrder".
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

        #endregion

        #region Criteria

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {

            private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder);
            public int IDPaymentOrder
            {
                get { return ReadProperty<int>(IDPaymentOrderProperty); }
                private set { LoadProperty<int>(IDPaymentOrderProperty, value); }
            }

            public Criteria(int idPaymentOrder)
            {
                this.IDPaymentOrder = idPaymentOrder;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }

        #endregion

        #region Data Access

        private void Create(Criteria criteria)
        {
            _idPaymentOrder = criteria.IDPaymentOrder;
        }

        private void Fetch(Criteria criteria)
        {
            _idPaymentOrder = criteria.IDPaymentOrder;
            // Runs pPaymentOrderTrans_S with the criteria and builds one child per returned row
            // through PaymentOrderTrans.Get.
            Fetch("pPaymentOrderTrans_S", criteria, PaymentOrderTrans.Get);
        }

        #endregion

        #region Update

        internal void Update()
        {
            // Children are deleted first and the deleted list is then cleared, so a removed item
            // is deleted once and not saved. The remaining items each run their own Update, which
            // returns early for unchanged ones.
            using (this.CollectionChangedBatch(false))
            {
                foreach (PaymentOrderTrans item in DeletedList)
                    item.DeleteSelf();
                DeletedList.Clear();

                foreach (PaymentOrderTrans item in this)
                    item.Update();
            }
        }

        #endregion

        #region DataPortal implementation

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Complete is reached only if Update returns without throwing, so a failure in any
            // child leaves the scope uncompleted.
            using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }

        #endregion

    }

}
