namespace VELVITO.Library.Item
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Serialization;
    using AvalancheX.Services;
    using AvalancheX.Transport.Client;

    /// <summary>
    ///     Collection of <see cref="ItemContact" /> objects.
    /// </summary>
    [Serializable]
    public sealed class ItemContactCollection : BusinessListBase<ItemContactCollection, ItemContact>
    {
        /// <summary>
        ///     Gets or sets the <see cref="IDItem" /> for the current selection.
        /// </summary>
        /// <value>
        ///     A <see cref="System.Int32"/> containing the <see cref="IDItem" /> value.
        /// </value>
        public int IDItem
        {
            get { return _idItem; }
            // Changing the item pushes the new value down to every row, so rows never point at
            // another item than their collection.
            internal set
            {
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
        ///     Represents the identifier of the currently selected Item.
        /// </summary>
        private int _idItem = int.MinValue;

        /// <summary>
        ///     Creates a new instance of <see cref="ItemContact"/>.
        /// </summary>
        private object AddNew()
        {
            var newItemContact = ItemContact.New(_idItem);
            Add(newItemContact);
            // Checks the rules again after Add, so the new row's broken rules show up in the list
            // at once.
            newItemContact.CheckRules();
            return newItemContact;
        }

        public static ItemContactCollection New(int idItem)
        {
            return New(new Criteria(idItem, false));
        }

        public static async Task<ItemContactCollection> NewAsync(int idItem)
        {
            return await DataPortal.CreateAsync<ItemContactCollection>(new Criteria(idItem, false));
        }

        /// <summary>
        ///     Creates a new <see cref="ItemContactCollection" /> object.
        /// </summary>
        /// <returns>A reference to the newly created <see cref="ItemContactCollection"/> object.</returns>
        private static ItemContactCollection New(Criteria criteria)
        {
            // On the client it builds the list in place without a data-portal round trip.
            // Elsewhere the data portal runs Create.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var ItemContacts = new ItemContactCollection();
                ItemContacts.Create(criteria);
                return ItemContacts;
            }

            return DataPortal.Create<ItemContactCollection>(criteria);
        }

        /// <summary>
        ///     Fetches the <see cref="ItemContact"/> objects of an item and passes them to the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemContactCollection>> callback, int idItem)
        {
            DataPortal.BeginFetch(new Criteria(idItem, false), callback);
        }

        /// <summary>
        ///     Fetches the <see cref="ItemContact"/> objects of an item and passes them to the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemContactCollection>> callback, int idItem, bool isReadOnly)
        {
            DataPortal.BeginFetch(new Criteria(idItem, isReadOnly), callback);
        }

        public static ItemContactCollection Get(int idItem)
        {
            return Get(new Criteria(idItem, false));
        }

        public static async Task<ItemContactCollection> GetAsync(int idItem)
        {
            return await DataPortal.FetchAsync<ItemContactCollection>(new Criteria(idItem, false));
        }

        public static ItemContactCollection Get(int idItem, bool isReadOnly)
        {
            return Get(new Criteria(idItem, isReadOnly));
        }

        public static async Task<ItemContactCollection> GetAsync(int idItem, bool isReadOnly)
        {
            return await DataPortal.FetchAsync<ItemContactCollection>(new Criteria(idItem, isReadOnly));
        }

        /// <summary>
        ///     Returns all <see cref="ItemContact"/> objects that are assigned to the given contact and items.
        /// </summary>
        /// <param name="idContact">Contact Id</param>
        /// <param name="idItemList">Item Id List</param>
        /// <returns>
        ///     A <see cref="ItemContactCollection"/> object matching with the criteria value(s).
        /// </returns>
        public static ItemContactCollection Get(int idContact, List<int> idItemList)
        {
            return Get(new Criteria(idContact, idItemList));
        }

        public static async Task<ItemContactCollection> GetAsync(int idContact, List<int> idItemList)
        {
            return await DataPortal.FetchAsync<ItemContactCollection>(new Criteria(idContact, idItemList));
        }


        /// <summary>
        ///     Returns all <see cref="ItemContact"/> objects that are assigned to the given contact and item codes.
        /// </summary>
        /// <param name="idContact">Contact Id</param>
        /// <param name="idCatalog">Catalog Id</param>
        /// <param name="codeList">Contact Item (Code) List</param>
        /// <returns>
        ///     A <see cref="ItemContactCollection"/> object matching with the criteria value(s).
        /// </returns>
        public static ItemContactCollection Get(int idContact, int idCatalog, List<string> codeList)
        {
            return Get(new Criteria(idContact, idCatalog, codeList));
        }

        public static async Task<ItemContactCollection> GetAsync(int idContact, int idCatalog, List<string> codeList)
        {
            return await DataPortal.FetchAsync<ItemContactCollection>(new Criteria(idContact, idCatalog, codeList));
        }

        /// <summary>
        ///     Returns a specified <see cref="ItemContactCollection"/> object.
        /// </summary>
        /// <param name="criteria">Criteria to aquire the data.</param>
        /// <returns>
        ///     A <see cref="ItemContactCollection"/> object matching with the criteria value(s).
        /// </returns>
        private static ItemContactCollection Get(Criteria criteria)
        {
            // Same split as New: a client fetches directly; other locations go through the data
            // portal, which calls DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var ItemContacts = new ItemContactCollection();
                ItemContacts.Fetch(criteria);
                return ItemContacts;
            }

            return DataPortal.Fetch<ItemContactCollection>(criteria);
        }

        /// <summary>
        ///     Returns a specified <see cref="ItemContactCollection"/> object.
        /// </summary>
        /// <param name="criteria">Criteria to aquire the data.</param>
        /// <returns>
        ///     A <see cref="ItemContactCollection"/> object matching with the criteria value(s).
        /// </returns>
        private static async Task<ItemContactCollection> GetAsync(Criteria criteria)
        {
            return await DataPortal.FetchAsync<ItemContactCollection>(criteria);
        }

        #region SERIALIZATION

        /// <summary>
        ///     Initializes a new instance of the <see cref="ItemContactCollection" /> class.
        /// </summary>
        private ItemContactCollection()
        {
        }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            // Saves the item key with the list state, because it is a plain field and not a
            // registered property.
            info.AddValue("_idItem", _idItem);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // Reads the key only if it was stored, so state saved without it keeps the
            // int.MinValue default.
            if (info.GetNameSet().Contains("_idItem"))
            {
                _idItem = info.GetValue<int>("_idItem");
            }
        }

        private ItemContactCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
        #region SERVER

        private void Create(Criteria criteria)
        {
            _idItem = criteria.IDItem;
        }

        private void Fetch(Criteria criteria)
        {
            FetchCore(criteria, ItemContact.Get);
        }

        /// <summary>
        /// The key is set before loading, and IsReadOnly only after. Loading rows into a list that
        /// is already read-only would not work.
        /// </summary>
        private void FetchCore(Criteria criteria, Func<DataMap, ItemContact> getChild)
        {
            _idItem = criteria.IDItem;
            // One procedure serves all three criteria shapes; the criteria fields that are not
            // used stay at int.MinValue or null.
            Fetch("pItemContact_S", criteria, getChild, -1);
            IsReadOnly = criteria.IsReadOnly;
        }

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            private static readonly IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);
            private static readonly IPropertyInfo<bool> IsReadonlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            private static readonly IPropertyInfo<List<string>> CodeListProperty = RegisterProperty<List<string>>(p => p.CodeList);
            private static readonly IPropertyInfo<List<int>> IDItemListProperty = RegisterProperty<List<int>>(p => p.IDItemList);

            public int IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            public int IDCatalog
            {
                get { return ReadProperty(IDCatalogProperty); }
                private set { LoadProperty(IDCatalogProperty, value); }
            }

            public bool IsReadOnly
            {
                get { return ReadProperty(IsReadonlyProperty); }
                private set { LoadProperty(IsReadonlyProperty, value); }
            }

            public List<string> CodeList
            {
                get { return ReadProperty(CodeListProperty); }
                private set { LoadProperty(CodeListProperty, value); }
            }

            public List<int> IDItemList
            {
                get { return ReadProperty(IDItemListProperty); }
                private set { LoadProperty(IDItemListProperty, value); }
            }

            /// <summary>
            /// Loads by item; IDContact is set to int.MinValue so it does not filter. IDCatalog
            /// stays 0 here.
            /// </summary>
            public Criteria(int idItem, bool isReadOnly)
            {
                IDItem = idItem;
                IDContact = int.MinValue;
                IsReadOnly = isReadOnly;
            }

            /// <summary>
            /// Loads by contact, catalog and the contact's item codes; IDItem set to int.MinValue
            /// means no single item.
            /// </summary>
            public Criteria(int idContact, int idCatalog, List<string> codeList)
            {
                IDItem = int.MinValue;
                IDContact = idContact;
                IDCatalog = idCatalog;
                CodeList = codeList;
                IsReadOnly = false;
            }

            /// <summary>
            /// Loads by contact and a list of item ids; IDCatalog stays 0.
            /// </summary>
            public Criteria(int idContact, List<int> idItemList)
            {
                IDItem = int.MinValue;
                IDContact = idContact;
                IDItemList = idItemList;
                IsReadOnly = false;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }
        #endregion SERVER

        #region SERVER_DATAPORTAL_METHODS

        /// <summary>
        /// Removes deleted rows first and clears the list, then saves the rows that remain. A
        /// re-added row with the same key is therefore deleted before it is written again.
        /// </summary>
        internal void Update()
        {
            foreach (ItemContact item in DeletedList)
            {
                item.DeleteSelf();
            }
            DeletedList.Clear();

            foreach (ItemContact item in this)
            {
                item.Update();
            }
        }

        #endregion SERVER_DATAPORTAL_METHODS

        #region SERVER_DATAPORTAL_OVERRIDES

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        ///     Executed when <see cref="DataPortal" /> calls <see cref="Save" /> to commit all changes to the current object
        ///     mapping in the DataSource.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // Runs all deletes and saves in one transaction; if Update throws, Complete is skipped
            // and nothing is committed.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        #endregion SERVER_DATAPORTAL_OVERRIDES
    }
}
