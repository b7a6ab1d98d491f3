/*
 * Models the payment methods offered by one payment service and keeps their display order. A
 * PaymentServiceMethod row comes from data and is mostly read-only. Only EnabledByService and
 * SortOrder can be set through their public setters. The collection is fetched by country and
 * payment service, on the server directly or else through DataPortal. It keeps SortOrder values
 * spaced in steps of 10 for enabled items, moving an item up or down by swapping values with a
 * neighbour. Saving runs each child's Update inside one transaction scope.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using Newtonsoft.Json;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Payment
{
    /// <summary>
    /// One payment method as offered by a provider for a payment service, plus the service-side
    /// switch and sort position.
    /// </summary>
    [Serializable]
    public sealed class PaymentServiceMethod : BusinessBase<PaymentServiceMethod>
    {
        private static readonly IPropertyInfo<int> IDPaymentServiceProperty = RegisterProperty<int>(p => p.IDPaymentService);
        private static readonly IPropertyInfo<int> IDPaymentMethodProperty = RegisterProperty<int>(p => p.IDPaymentMethod);
        /// <summary>
        /// Provider-side values carry Insert(false) and Update(false) metadata. Of the registered
        /// properties only IDPaymentService, IDPaymentMethod, EnabledByService and SortOrder lack
        /// it.
        /// </summary>
        private static readonly IPropertyInfo<int> IDPaymentProviderProperty = RegisterProperty<int>(p => p.IDPaymentProvider, Resources.PaymentServiceMethod_IDPaymentProvider, new IPropertyMetadata[]
        {
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        private static readonly IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code, Resources.PaymentServiceMethod_Code, new IPropertyMetadata[]
        {
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, Resources.PaymentServiceMethod_Name, new IPropertyMetadata[]
        {
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        private static readonly IPropertyInfo<decimal> MinValueProperty = RegisterProperty<decimal>(p => p.MinValue, Resources.PaymentServiceMethod_MinValue, new IPropertyMetadata[]
        {
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        private static readonly IPropertyInfo<decimal> MaxValueProperty = RegisterProperty<decimal>(p => p.MaxValue, Resources.PaymentServiceMethod_MaxValue, new IPropertyMetadata[]
        {
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        private static readonly IPropertyInfo<string> ImageUrlProperty = RegisterProperty<string>(p => p.ImageUrl, new IPropertyMetadata[]
        {
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        private static readonly IPropertyInfo<bool> EnabledByProviderProperty = RegisterProperty<bool>(p => p.EnabledByProvider, Resources.PaymentServiceMethod_EnabledByProvider, new IPropertyMetadata[]
        {
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        /// <summary>
        /// EnabledByService and SortOrder are the two values changed through their public setters,
        /// via SetProperty.
        /// </summary>
        private static readonly IPropertyInfo<bool> EnabledByServiceProperty = RegisterProperty<bool>(p => p.EnabledByService, Resources.PaymentServiceMethod_EnabledByService);
        private static readonly IPropertyInfo<short> SortOrderProperty = RegisterProperty<short>(p => p.SortOrder, Resources.PaymentServiceMethod_SortOrder);

        
        public int IDPaymentService
        {
            get { return ReadProperty(IDPaymentServiceProperty); }
            internal set => LoadProperty(IDPaymentServiceProperty, value);
        }

        public int IDPaymentMethod
        {
            get { return ReadProperty(IDPaymentMethodProperty); }
        }

        public int IDPaymentProvider
        {
            get { return ReadProperty(IDPaymentProviderProperty); }
        }

        public string Code
        {
            get { return ReadProperty(CodeProperty); }
        }

        public string Name
        {
            get { return ReadProperty(NameProperty); }
        }

        public decimal MinValue
        {
            get { return ReadProperty(MinValueProperty); }
        }

        public decimal MaxValue
        {
            get { return ReadProperty(MaxValueProperty); }
        }

        public string ImageUrl
        {
            get { return ReadProperty(ImageUrlProperty); }
        }

        public bool EnabledByProvider
        {
            get { return ReadProperty(EnabledByProviderProperty); }
        }

        public bool EnabledByService
        {
            get { return ReadProperty(EnabledByServiceProperty); }
            set => SetProperty(EnabledByServiceProperty, value);
        }

        public short SortOrder
        {
            get => ReadProperty(SortOrderProperty);
            set => SetProperty(SortOrderProperty, value);

        }

        /// <summary>
        /// Returns true only when both the provider and the service enable the method and the
        /// amount fits the limits. A limit equal to decimal.MinValue counts as no limit on that
        /// side.
        /// </summary>
        public bool CanBeUsedForTransaction(decimal totalAmount)
        {
            if (EnabledByProvider && EnabledByService)
            {
                // Example: MinValue 10 and MaxValue decimal.MinValue. Then 50 passes because there
                // is no upper limit, and 5 fails the lower limit.
                if ((MinValue == decimal.MinValue || MinValue <= totalAmount)
                    && (MaxValue == decimal.MinValue || MaxValue >= totalAmount))
                {
                    return true;
                }
            }

            return false;
        }

        internal static PaymentServiceMethod Get(DataMap map)
        {
            return new PaymentServiceMethod(map);
        }

        private PaymentServiceMethod(DataMap map)
        {
            Fetch(map);
        }

        private PaymentServiceMethod()
        { }

        private PaymentServiceMethod(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Only an item whose own values changed is written, through "pPaymentServiceMethod_IU". It
        /// is marked old afterwards in either case.
        /// </summary>
        internal void Update()
        {
            if (IsDirty == false) return;

            if (IsSelfDirty)
            {
                Update("pPaymentServiceMethod_IU");
            }

            MarkOld();
        }
    }

    /// <summary>
    /// The methods of one payment service. It keeps display order through SortOrder and sets that
    /// order automatically when an item is switched on or off.
    /// </summary>
    [Serializable]
    public sealed class PaymentServiceMethodCollection : BusinessListBase<PaymentServiceMethodCollection, PaymentServiceMethod>
    {
        /// <summary>
        /// Plain field, not a registered property, so OnGetState and OnSetState carry it across
        /// serialization by hand.
        /// </summary>
        private int _idPaymentService = int.MinValue;

        public int IDPaymentService
        {
            get { return _idPaymentService; }
            // A changed value is pushed to every child, so all items name the same service.
            // Setting the same value again does nothing.
            internal set
            {
                if (_idPaymentService != value)
                {
                    _idPaymentService = value;

                    // update IDPaymentService of all children
                    foreach (var pc in this)
                    {
                        pc.IDPaymentService = _idPaymentService;
                    }
                }
            }
        }

        public void SortDown(PaymentServiceMethod item)
        {
            Sort(item, 10);
        }

        public void SortUp(PaymentServiceMethod item)
        {
            Sort(item, -10);
        }

        /// <summary>
        /// Moves an item by 10 places in SortOrder and swaps with whatever item already holds the
        /// target value. For example an item at 20 moved down goes to 30, and the item that was at
        /// 30 gets 20.
        /// </summary>
        private void Sort(PaymentServiceMethod item, short offset)
        {
            var currentValue = item.SortOrder;
            var newSortOrder = (short)(currentValue + offset);

            // The lambda's condition tests item.EnabledByService, the moved item, and not the
            // candidate i.
            var swapItem = this.FirstOrDefault(i => i.SortOrder == newSortOrder && item.EnabledByService);
            if (swapItem != null) swapItem.SortOrder = currentValue;

            item.SortOrder = newSortOrder;
        }

        /// <summary>
        /// An item can move down only if it is enabled and not already at the highest SortOrder
        /// among enabled items. With no enabled items the limit is 0. A null item gives false.
        /// </summary>
        public bool CanSortDown(PaymentServiceMethod item)
        {
            if (item == null) return false;

            var enabledByServiceItems = this.Where(i => i.EnabledByService);
            var maxSortOrder = enabledByServiceItems.Any() ? enabledByServiceItems.Max(i => i.SortOrder) : (short)0;

            return item.SortOrder.Equals(maxSortOrder) == false && item.EnabledByService;
        }

        /// <summary>
        /// Mirror of CanSortDown, using the lowest SortOrder among enabled items.
        /// </summary>
        public bool CanSortUp(PaymentServiceMethod item)
        {
            if (item == null) return false;

            var enabledByServiceItems = this.Where(i => i.EnabledByService);
            var minSortOrder = enabledByServiceItems.Any() ? enabledByServiceItems.Min(i => i.SortOrder) : (short)0;

            return item.SortOrder.Equals(minSortOrder) == false && item.EnabledByService;
        }

        /// <summary>
        /// Forwards property changes of child methods. Events without PropertyChangedArgs are
        /// skipped.
        /// </summary>
        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            base.OnChildChanged(e);

            if (e.ChildObject is PaymentServiceMethod obj && e.PropertyChangedArgs != null)
            {
                OnPaymentServicePropertyChanged(obj, e.PropertyChangedArgs.PropertyName);
            }
        }

        private void OnPaymentServicePropertyChanged(PaymentServiceMethod obj, string propertyName)
        {
            if (propertyName == nameof(obj.EnabledByService))
            {
                // Enabling places the item after all others: if the highest SortOrder is 30 it
                // gets 40. Disabling resets it to 0. The Max always has at least obj to read,
                // since obj is a child.
                obj.SortOrder = obj.EnabledByService ? (short)(this.Max(i => i.SortOrder) + 10) : (short)0;
            }
        }

        private PaymentServiceMethodCollection()
        { }

        /// <summary>
        /// Creates a collection with no items and _idPaymentService left at int.MinValue.
        /// </summary>
        public static PaymentServiceMethodCollection Empty()
        {
            return new PaymentServiceMethodCollection();
        }

        private PaymentServiceMethodCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        /// <summary>
        /// Callback form: the fetch starts through DataPortal.BeginFetch and the result arrives in
        /// the handler.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PaymentServiceMethodCollection>> callback, int idCountry, int idPaymentService)
        {
            DataPortal.BeginFetch<PaymentServiceMethodCollection>(new Criteria(idCountry, idPaymentService), callback);
        }

        public static PaymentServiceMethodCollection Get(int idCountry, int idPaymentService)
        {
            return Get(new Criteria(idCountry, idPaymentService));
        }

        /// <summary>
        /// On the server the collection fills itself directly. Elsewhere the same criteria go
        /// through DataPortal.Fetch.
        /// </summary>
        private static PaymentServiceMethodCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var col = new PaymentServiceMethodCollection();
                col.Fetch(criteria);

                return col;
            }

            return DataPortal.Fetch<PaymentServiceMethodCollection>(criteria);
        }

        public static Task<PaymentServiceMethodCollection> GetAsync(int idCountry, int idPaymentService)
        {
            return DataPortal.FetchAsync<PaymentServiceMethodCollection>(new Criteria(idCountry, idPaymentService));
        }

        /// <summary>
        /// Saves and restores _idPaymentService alongside the base state, since the field is not a
        /// registered property.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idPaymentService", _idPaymentService);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            _idPaymentService = info.GetValue<int>("_idPaymentService");
        }

        /// <summary>
        /// The service ID is taken from the criteria before the rows are read. Each row becomes an
        /// item through PaymentServiceMethod.Get.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            _idPaymentService = criteria.IDPaymentService;

            Fetch("pPaymentServiceMethod_S", criteria, PaymentServiceMethod.Get);
        }

        /// <summary>
        /// Each item decides for itself whether to write. The loop runs inside the scope returned
        /// by CollectionChangedBatch, which is disposed when the loop ends.
        /// </summary>
        internal void Update()
        {
            using (CollectionChangedBatch())
            {
                foreach (var i in this)
                {
                    i.Update();
                }
            }
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// All items are saved in one transaction. Complete is reached only if every Update returns
        /// without an exception.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                transaction.Complete();
            }
        }

        /// <summary>
        /// Country and payment service that select the rows for "pPaymentServiceMethod_S". It
        /// travels through DataPortal, hence the serialization constructor.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
            private static readonly IPropertyInfo<int> IDPaymentServiceProperty = RegisterProperty<int>(p => p.IDPaymentService);
            public int IDCountry
            {
                get { return ReadProperty(IDCountryProperty); }
                private set => LoadProperty(IDCountryProperty, value);
            }

            public int IDPaymentService
            {
                get { return ReadProperty(IDPaymentServiceProperty); }
                private set => LoadProperty(IDPaymentServiceProperty, value);
            }

            public Criteria(int idCountry, int idPaymentService)
            {
                IDCountry = idCountry;
                IDPaymentService = idPaymentService;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }
        }
    }
}
