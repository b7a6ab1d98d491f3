using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Serialization;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// ItemCodeCollection (editable root collection).
    /// </summary>
    [Serializable]
    public sealed class ItemCodeCollection : BusinessListBase<ItemCodeCollection, ItemCode>
    {
        #region Factory Methods

        /// <summary>
        /// Creates a new ItemCodeCollection.
        /// </summary>
        /// <param name="idItem">ID Item to which the collection belongs.</param>
        /// <param name="editable">Make the collection editable and generate empty record when not present.</param>
        /// <returns>New ItemCodeCollection.</returns>
        public static ItemCodeCollection New(int idItem, bool? editable)
        {
            // New collections are never read-only. Only the Get overloads pass isReadOnly through.
            return New(new Criteria(idItem, editable, false));
        }

        /// <summary>
        /// Creates a new ItemCodeCollection asynchronously.
        /// </summary>
        /// <param name="idItem">ID Item to which the collection belongs.</param>
        /// <param name="editable">Make the collection editable and generate empty record when not present.</param>
        /// <returns>A task to await the result.</returns>
        public static Task<ItemCodeCollection> NewAsync(int idItem, bool? editable)
        {
            return DataPortal.CreateAsync<ItemCodeCollection>(new Criteria(idItem, editable, false));
        }

        /// <summary>
        /// Creates a new ItemCodeCollection.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        /// <returns>New ItemCodeCollection.</returns>
        private static ItemCodeCollection New(Criteria criteria)
        {
            // When already on the server, the collection is built in place so no second portal hop
            // is made. Callers elsewhere go through the portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemCodeCollection();
                result.Create(criteria);
                return result;
            }

            // On the client, DataPortalCreate runs Create on the portal side with this same
            // Criteria.
            return DataPortal.Create<ItemCodeCollection>(criteria);
        }

        /// <summary>
        /// Retrieves an existing ItemCodeCollection.
        /// </summary>
        /// <param name="callback">Callback invoked with the result.</param>
        /// <param name="idItem">ID Item to which the collection belongs.</param>
        /// <param name="editable">Make the collection editable and generate empty record when not present.</param>
        /// <param name="isReadOnly">Configure the collection as read only.</param>
        public static void Get(EventHandler<DataPortalResult<ItemCodeCollection>> callback, 
                               int idItem, bool? editable, bool isReadOnly)
        {
            // This is the callback form. The result or error arrives in DataPortalResult rather
            // than as a return value.
            DataPortal.BeginFetch<ItemCodeCollection>
                (new Criteria(idItem, editable, isReadOnly), callback);
        }

        /// <summary>
        /// Retrieves an existing ItemCodeCollection.
        /// </summary>
        /// <param name="idItem">ID Item to which the collection belongs.</param>
        /// <param name="editable">Make the collection editable and generate empty record when not present.</param>
        /// <param name="isReadOnly">Configure the collection as read only.</param>
        /// <returns>Existing ItemCodeCollection.</returns>
        public static ItemCodeCollection Get(int idItem, bool? editable, bool isReadOnly)
        {
            return Get(new Criteria(idItem, editable, isReadOnly));
        }

        /// <summary>
        /// Retrieves an existing ItemCodeCollection asynchronously.
        /// </summary>
        /// <param name="idItem">ID Item to which the collection belongs.</param>
        /// <param name="editable">Make the collection editable and generate empty record when not present.</param>
        /// <param name="isReadOnly">Configure the collection as read only.</param>
        /// <returns>A task to await the result.</returns>
        public static Task<ItemCodeCollection> GetAsync(int idItem, bool? editable, bool isReadOnly)
        {
            return DataPortal.FetchAsync<ItemCodeCollection>(new Criteria(idItem, editable, isReadOnly));
        }

        /// <summary>
        /// Retrieves an existing ItemCodeCollection.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        /// <returns>Existing ItemCodeCollection.</returns>
        private static ItemCodeCollection Get(Criteria criteria)
        {
            // This mirrors New: build directly on the server, otherwise route through
            // DataPortal.Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemCodeCollection();
                result.Fetch(criteria);
                return result;
            }

            return DataPortal.Fetch<ItemCodeCollection>(criteria);
        }

        /// <summary>
        /// Retrieves an existing ItemCodeCollection asynchronously.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        /// <returns>A task to await the result.</returns>
        private static Task<ItemCodeCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemCodeCollection>(criteria);
        }


        /// <summary>
        /// Adds a new ItemCode to the collection
        /// </summary>
        /// <param name="idItemCodeType">ID Item CodeType to add.</param>
        /// <param name="value">CodeType value to add.</param>
        public ItemCode AddNew(int idItemCodeType, string value)
        {
            // The code takes the collection's current _idItem. Before an item id is assigned, that
            // is int.MinValue, and the IDItem setter updates the code later.
            var map = new DataMap
                {
                    { "IDItem", _idItem },
                    { "IDItemCodeType", idItemCodeType },
                    { "Value", value }
                };

            var item = ItemCode.New(map);
            Add(item);
            return item;
        }

        /// <summary>
        /// Sets (adds or updates) item CodeType in the ItemCodeCollection
        /// </summary>
        /// <param name="idItemCodeType">ID Item CodeType to add.</param>
        /// <param name="value">CodeType value to set.</param>
        /// <returns>Added or updated ItemCode.</returns>
        public ItemCode Set(int idItemCodeType, string value)
        {
            // Only the first code of a given type is updated. Set keeps one code per type only
            // while AddNew is not also used for the same type.
            var childItemCode = this.FirstOrDefault(p => p.IDItemCodeType == idItemCodeType);

            if (childItemCode == null)
                childItemCode = AddNew(idItemCodeType, value);
            else
                childItemCode.Value = value;

            return childItemCode;
        }

        #endregion

        #region Fields and Properties

        /// <summary>
        /// int.MinValue means no item id has been assigned yet.
        /// </summary>
        private int _idItem = int.MinValue;

        /// <summary>
        /// Gets or sets the ID Item.
        /// </summary>
        /// <value>ID Item.</value>
        public int IDItem
        {
            get { return _idItem; }
            internal set
            {
                // The value only propagates when it changes. Every existing child then receives
                // the new id. Codes added afterwards get it through AddNew.
                if (_idItem != value)
                {
                    _idItem = value;

                    //Update children
                    foreach (var itemCode in this)
                    {
                        itemCode.IDItem = _idItem;
                    }
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private constructor used for serialization of the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        private ItemCodeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Parameterless private constructor.
        /// </summary>
        private ItemCodeCollection()
        {
        }

        #endregion

        /// <summary>
        /// When overridden in a derived class, gets the current object state by copying it into the SerializationInfo.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data from the object.</param>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // _idItem is a plain field, not a registered property, so it has to be written to the
            // serialized state by hand.
            info.AddValue("_idItem", _idItem);
        }

        /// <summary>
        /// When overridden in a derived class, gets the current object state by copying it from the SerializationInfo.
        /// </summary>
        /// <param name="info">The SerializationInfo to read data from.</param>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // Serialized state without the key leaves _idItem at its initial int.MinValue instead
            // of throwing.
            if (info.GetNameSet().Contains("_idItem"))
                _idItem = info.GetValue<int>("_idItem");
        }

        #region Inner class

        /// <summary>
        /// Criteria for the object.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Fields and Properties

            /// <summary>
            /// Metadata for the IDItem property.
            /// </summary>
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

            /// <summary>
            /// Gets or sets the IDItem.
            /// </summary>
            /// <value>IDItem.</value>
            public int IDItem
            {
                get { return ReadProperty<int>(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            /// <summary>
            /// Metadata for the Editable property.
            /// </summary>
            private static IPropertyInfo<bool?> EditableProperty = RegisterProperty<bool?>(p => p.Editable);

            /// <summary>
            /// Gets or sets the Editable.
            /// </summary>
            /// <value>Editable.</value>
            public bool? Editable
            {
                get { return ReadProperty<bool?>(EditableProperty); }
                private set { LoadProperty(EditableProperty, value); }
            }

            /// <summary>
            /// Metadata for the IsReadOnly property.
            /// </summary>
            private static IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);

            /// <summary>
            /// Gets or sets if IsReadOnly.
            /// </summary>
            /// <value>IsReadOnly.</value>
            public bool IsReadOnly
            {
                get { return ReadProperty<bool>(IsReadOnlyProperty); }
                private set { LoadProperty(IsReadOnlyProperty, value); }
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria"/> class.
            /// </summary>
            /// <param name="idItem">ID Item to which the collection belongs.</param>
            /// <param name="editable">Make the collection editable and generate empty record when not present.</param>
            /// <param name="isReadOnly">Configure the collection as read only.</param>
            public Criteria(int idItem, bool? editable, bool isReadOnly)
            {
                IDItem = idItem;
                Editable = editable;
                IsReadOnly = isReadOnly;
            }

            /// <summary>
            /// Private constructor used for serialization of the object.
            /// </summary>
            /// <param name="info">The SerializationInfo.</param>
            /// <param name="context">The StreamingContext.</param>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            #endregion
        }

        #endregion

        #region Business Methods

        /// <summary>
        /// Creates a new ItemCodeCollection.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        private void Create(Criteria criteria)
        {
            // This assignment is repeated in FetchCore. Either one is enough for AddNew to see the
            // id.
            _idItem = criteria.IDItem;
            // Create also reads pItemCode_S, but it builds each row through ItemCode.New. The
            // loaded codes therefore stay new and are written on the next save.
            FetchCore(criteria, ItemCode.New);
        }

        /// <summary>
        /// Retrieves an existing ItemCodeCollection.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        private void Fetch(Criteria criteria)
        {
            // Rows from pItemCode_S become existing codes through ItemCode.Get, which marks each
            // of them old.
            FetchCore(criteria, ItemCode.Get);
        }

        /// <summary>
        /// Core fetch routine.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        /// <param name="getChild">Child fetch method.</param>
        private void FetchCore(Criteria criteria, Func<DataMap, ItemCode> getChild)
        {
            // This is set before the fetch, so the id is known while children are being built.
            _idItem = criteria.IDItem;

            // Editable is sent as-is, including null, so the procedure decides how it is handled.
            var map = new DataMap
                {
                    { "IDItem", criteria.IDItem },
                    { "Editable", criteria.Editable },
                };

            // Each returned row is turned into a child by getChild. That choice is what separates
            // Create from Fetch.
            Fetch("pItemCode_S", map, getChild);

            // Set read only for the collection
            IsReadOnly = criteria.IsReadOnly;            
        }

        /// <summary>
        /// Stores the IsDirty item codes collections
        /// </summary>
        internal void Update()
        {
            // Change notifications are batched while the children are saved, so listeners are not
            // signalled once per code.
            using (CollectionChangedBatch())
            {
                // Removed codes are held in DeletedList and are written before the remaining ones,
                // without a value, so pItemCode_IUD deletes them.
                foreach (var deletedChild in DeletedList)
                {
                    deletedChild.Value = null;
                    deletedChild.Update();
                }

                DeletedList.Clear();

                foreach (var child in this)
                {
                    // Each child decides for itself whether to write, so clean children cost
                    // nothing.
                    child.Update();
                }
            }
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Inserts a new BusinessObject in the database.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        /// <summary>
        /// Retrieves an existing BusinessBaseList from the database.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Updates the BusinessBaseList in the database.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // All child writes share one transaction. If Update throws, Complete is never reached
            // and the writes are rolled back.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        #endregion
    }
}
