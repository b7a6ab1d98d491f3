/*
 * Holds the barcodes of one item and unit as a serializable child list, together with item, unit
 * and catalog ids that stay int.MinValue until Create, Fetch or deserialization sets them. The
 * static factories run Create or Fetch directly when already on the server, and go through
 * DataPortal otherwise; DataPortalCreate and DataPortalFetch route back to the same methods. The
 * stored ids are handed to each new child and are written to serialization state so they survive
 * transfer. The sort helpers swap Sort values between neighbouring barcodes. Saving goes through
 * DataPortalUpdate, which deletes removed children and then updates the rest inside a single
 * transaction scope.
 */
using System;
using System.Linq;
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

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Коллекция штриход-кодов.
    /// </summary>
    [Serializable]
    public sealed class ItemBarCodeCollection : BusinessListBase<ItemBarCodeCollection, ItemBarCode>
    {
        /// <summary>
        /// Идентификатор товара.
        /// </summary>
        public int IDItem
        {
            get { return _idItem; }
            internal set
            {
                // Only a real change is pushed to the children, so assigning the same id does not
                // touch any child property.
                if (!_idItem.Equals(value))
                {
                    _idItem = value;
                    foreach (var item in this)
                    {
                        item.IDItem = _idItem;
                    }
                }
            }
        }
        /// <summary>
        /// int.MinValue marks the id as not yet known; it is the same marker ItemBarCode treats as
        /// "type not set".
        /// </summary>
        private int _idItem = int.MinValue;

        /// <summary>
        /// Has no property of its own. It is set only by Create, FetchCore and OnSetState, and it
        /// reaches the children only through AddNew.
        /// </summary>
        private int _idUnit = int.MinValue;

        /// <summary>
        /// Каталог.
        /// </summary>
        public int IDCatalog
        {
            get { return _idCatalog; }
            internal set
            {
                if (!_idCatalog.Equals(value))
                {
                    _idCatalog = value;
                    foreach (var item in this)
                    {
                        item.IDCatalog = _idCatalog;
                    }
                }
            }
        }
        private int _idCatalog = int.MinValue;

        #region Overrides

        /// <summary>
        /// Gives the new barcode the next sort position after the current highest, or 1 for an
        /// empty list. With existing sorts {1, 3, 2}, the maximum is 3 and the new barcode gets 4.
        /// The barcode inherits the collection's item, unit and catalog ids.
        /// </summary>
        public ItemBarCode AddNew()
        {
            short maxSort = 0;
            if (this.Count != 0)
            {
                maxSort = this.Select(ibc => ibc.Sort).Max();
            }
            maxSort++;

            ItemBarCode newItemBarCode = ItemBarCode.New(_idItem, _idUnit, maxSort, _idCatalog);

            this.Add(newItemBarCode);
            return newItemBarCode;
        }

        #endregion

        /// <summary>
        /// Swaps the item with the barcode whose Sort is exactly one higher. The neighbour is first
        /// parked at short.MaxValue, so the two never hold the same value midway. With the item at
        /// 2 and the neighbour at 3, the neighbour goes to MaxValue, the item to 3, and the
        /// neighbour to 2. If there is no neighbour, the item simply moves up by one.
        /// </summary>
        public void SortDown(ItemBarCode item)
        {
            var currentSort = item.Sort;
            foreach (var ibc in this)
            {
                if (ibc.Sort == currentSort + 1)
                {
                    ibc.Sort = short.MaxValue;
                    item.Sort++;
                    ibc.Sort = currentSort;
                    return;
                }
            }
            item.Sort++;
        }

        /// <summary>
        /// Mirrors SortDown, using the barcode one position lower. Items at 0 or below stay where
        /// they are. With the item at 3 and the neighbour at 2, they end up at 2 and 3.
        /// </summary>
        public void SortUp(ItemBarCode item)
        {
            var currentSort = item.Sort;
            if (currentSort < 1) return;
            foreach (var ibc in this)
            {
                if (ibc.Sort == currentSort - 1)
                {
                    ibc.Sort = short.MaxValue;
                    item.Sort--;
                    ibc.Sort = currentSort;
                    return;
                }
            }
            item.Sort--;
        }

        /// <summary>
        /// False for null, or when the item already holds the highest Sort in the list.
        /// </summary>
        public bool CanSortDown(ItemBarCode item)
        {
            if (item == null) return false;
            var maxSort = this.Select(ibc => ibc.Sort).Max();
            return !item.Sort.Equals(maxSort);
        }

        /// <summary>
        /// False for null, or when the item already holds the lowest Sort in the list.
        /// </summary>
        public bool CanSortUp(ItemBarCode item)
        {
            if (item == null) return false;
            var minSort = this.Select(ibc => ibc.Sort).Min();
            return !item.Sort.Equals(minSort);
        }

        #region Factory Methods

        /// <summary>
        /// A newly created collection is never read-only.
        /// </summary>
        public static ItemBarCodeCollection New(int idItem, int idUnit, int idCatalog)
        {
            return New(new Criteria(idItem, idUnit, idCatalog, false));
        }

        public static Task<ItemBarCodeCollection> NewAsync(int idItem, int idUnit, int idCatalog)
        {
            return DataPortal.CreateAsync<ItemBarCodeCollection>(new Criteria(idItem, idUnit, idCatalog, false));
        }

        /// <summary>
        /// On the server it builds the object in place; on the client the data portal runs
        /// DataPortalCreate instead.
        /// </summary>
        private static ItemBarCodeCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemBarCodeCollection();
                result.Create(criteria);
                return result;
            }

            return DataPortal.Create<ItemBarCodeCollection>(criteria);
        }

        public static ItemBarCodeCollection Get(int idItem, int idUnit, int idCatalog, bool isReadOnly)
        {
            return Get(new Criteria(idItem, idUnit, idCatalog, isReadOnly));
        }

        public static Task<ItemBarCodeCollection> GetAsync(int idItem, int idUnit, int idCatalog, bool isReadOnly)
        {
            return DataPortal.FetchAsync<ItemBarCodeCollection>(new Criteria(idItem, idUnit, idCatalog, isReadOnly));
        }

        /// <summary>
        /// Callback form: the fetch starts through DataPortal.BeginFetch, and the result arrives in
        /// the completed handler.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemBarCodeCollection>> completed, int idItem, int idUnit, int idCatalog, bool isReadOnly)
        {
            DataPortal.BeginFetch<ItemBarCodeCollection>(new Criteria(idItem, idUnit, idCatalog, isReadOnly), completed);
        }

        private static ItemBarCodeCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemBarCodeCollection();
                result.Fetch(criteria);
                return result;
            }

            return DataPortal.Fetch<ItemBarCodeCollection>(criteria);
        }

        private static Task<ItemBarCodeCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemBarCodeCollection>(criteria);
        }

        #endregion

        #region Private Constructors

        private ItemBarCodeCollection()
        { }

        private ItemBarCodeCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region Pseudo-Get Methods

        /// <summary>
        /// Besides the three ids, it carries the read-only flag that FetchCore applies after
        /// loading.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

            public int IDItem { get { return ReadProperty(IDItemProperty); } private set { LoadProperty(IDItemProperty, value); } }

            private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);

            public int IDUnit { get { return ReadProperty(IDUnitProperty); } private set { LoadProperty(IDUnitProperty, value); } }

            private static IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);

            public int IDCatalog { get { return ReadProperty(IDCatalogProperty); } private set { LoadProperty(IDCatalogProperty, value); } }

            private static IPropertyInfo<bool> IsReadonlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);

            public bool IsReadOnly { get { return ReadProperty(IsReadonlyProperty); } private set { LoadProperty(IsReadonlyProperty, value); } }

            public Criteria(int idItem, int idUnit, int idCatalog, bool isReadOnly)
            {
                IDItem = idItem;
                IDUnit = idUnit;
                IDCatalog = idCatalog;
                IsReadOnly = isReadOnly;
            }

            #region Смена сериализатора

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }

            #endregion
        }

        #endregion

        #region Serialization Notification

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // The keys are literal field names, so they match the nameof keys that OnSetState
            // reads.
            info.AddValue("_idItem", _idItem);
            info.AddValue("_idUnit", _idUnit);
            info.AddValue("_idCatalog", _idCatalog);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // Each value is restored only if its name is present. A missing entry leaves that
            // field at its current value, which is int.MinValue on a fresh instance.
            var nameSet = info.GetNameSet();
            if (nameSet.Contains(nameof(_idItem)))
                _idItem = info.GetValue<int>(nameof(_idItem));
            if (nameSet.Contains(nameof(_idUnit)))
                _idUnit = info.GetValue<int>(nameof(_idUnit));
            if (nameSet.Contains(nameof(_idCatalog)))
                _idCatalog = info.GetValue<int>(nameof(_idCatalog));
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Only records the ids; the list stays empty until AddNew is called.
        /// </summary>
        private void Create(Criteria criteria)
        {
            _idItem = criteria.IDItem;
            _idUnit = criteria.IDUnit;
            _idCatalog = criteria.IDCatalog;
        }

        private void Fetch(Criteria criteria)
        {
            FetchCore(criteria, ItemBarCode.Get);
        }

        /// <summary>
        /// The stored procedure is queried by item and unit only. The catalog is stored on the
        /// collection but is not sent. Each returned row becomes a child through getChild, and
        /// IsReadOnly is set last, after the children are in the list.
        /// </summary>
        private void FetchCore(Criteria criteria, Func<DataMap, ItemBarCode> getChild)
        {
            _idItem = criteria.IDItem;
            _idUnit = criteria.IDUnit;
            _idCatalog = criteria.IDCatalog;

            var map = new DataMap
            {
                { "IDItem", criteria.IDItem },
                { "IDUnit", criteria.IDUnit }
            };

            this.Fetch("pItemBarCode_S", map, getChild);

            IsReadOnly = criteria.IsReadOnly;
        }

        internal void Update()
        {
            // Deletions run before updates. DeletedList is cleared only after every DeleteSelf
            // call has returned, so an exception leaves the removed children still listed.
            using (CollectionChangedBatch())
            {
                foreach (var item in DeletedList)
                {
                    item.DeleteSelf();
                }
                DeletedList.Clear();

                foreach (var item in this)
                {
                    item.Update();
                }
            }
        }

        #endregion

        #region Смена сериализатора

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Complete is reached only if Update does not throw. If it throws, the scope is disposed
        /// without being completed.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            var scopeFactory = ServiceProvider.GetService<ITransactionScopeFactory>();
            using (ITransactionScope transactionScope = scopeFactory.Create())
            {
                Update();
                transactionScope.Complete();
            }
        }

        #endregion
    }
}
