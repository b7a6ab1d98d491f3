using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using AvalancheX.Serialization;
using Newtonsoft.Json;

namespace VELVITO.Library.Item {
    /// <summary>
    /// ItemPropCollection (Editable child list).<br/>
    /// This is an automatically generated class.
    /// </summary>
    /// <remarks>
    /// Contains a list of <see cref="ItemProp"/> objects.<br/>
    /// The items of the collection are <see cref="ItemProp"/> objects.
    /// </remarks>
    [Serializable]
    public sealed class ItemPropCollection : BusinessListBase<ItemPropCollection, ItemProp>, AvalancheX.Business.ObjectLogging.ILogChange {
        /// <summary>
        /// int.MinValue marks "not set"; the same sentinel is used for IDArchetype and for the IDs
        /// of the null value, so it must never be a real key.
        /// </summary>
        private int _idLanguage = int.MinValue;
        private int _idItem = int.MinValue;

        /// <summary>
        /// Gets the current Item.
        /// </summary>
        public int IDItem {
            get { return _idItem; }
            set {
                // Pushing the item to every child only when the value changes avoids marking
                // unchanged children dirty through their setters.
                if (!_idItem.Equals(value)) {
                    _idItem = value;

                    foreach(var prop in this) {
                        prop.IDItem = _idItem;
                    }
                }
            }
        }

        /// <summary>
        /// Defines object as log object Assign || Update
        /// </summary>
        public AvalancheX.Business.ObjectLogging.LogType LogType {
            get { return AvalancheX.Business.ObjectLogging.LogType.AssignOrUpdate; }
        }

        /// <summary>
        /// Copies values from the source only for properties present in both collections, matched
        /// by IDProp; properties found in just one side are left untouched.
        /// </summary>
        public void CopyValues(ItemPropCollection source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            // A join, not a lookup, so a duplicate IDProp in either collection makes CopyValue run
            // once per matching pair, and the last source wins.
            var join = from targetProp in this
                       join sourceProp in source on targetProp.IDProp equals sourceProp.IDProp
                       select new
                       {
                         TargetProp = targetProp,
                         SourceProp = sourceProp  
                       };

            // ToList materialises the pairs first, so CopyValue cannot disturb the enumeration of
            // this collection while it runs.
            foreach (var j in join.ToList())
            {
                j.TargetProp.CopyValue(j.SourceProp);
            }
        }

        /// <summary>
        /// Clears every property in the collection; what counts as empty is decided per ItemProp.
        /// </summary>
        public void SetEmptyValues() {
            foreach (var itemProp in this) {
                itemProp.SetEmptyValues();
            }
        }

        /// <summary>
        /// True when any property has a selected value or a non-empty text value; an empty
        /// collection gives false.
        /// </summary>
        public bool CanSetEmptyValues() {
            return this.Any(t => t.CountSelectedPropValues > 0) ? true : this.Any(t => !string.IsNullOrEmpty(t.Value));
        }

        #region Factory Methods

        /// <summary>
        /// Factory method. Asynchronously loads an <see cref="ItemPropCollection"/> collection.
        /// </summary>
        /// <param name="callback">The completion callback method.</param>
        public static void Get(EventHandler<DataPortalResult<ItemPropCollection>> callback, int idItem, int idLanguage, int idArchetype) {
            ItemPropCollection.Criteria criteria = new ItemPropCollection.Criteria(idItem, false, idLanguage, idArchetype);
            DataPortal.BeginFetch<ItemPropCollection>(criteria, callback);
        }

        /// <summary>
        /// Factory method. Asynchronously loads an <see cref="ItemPropCollection"/> collection.
        /// </summary>
        /// <param name="callback">The completion callback method.</param>
        public static void Get(EventHandler<DataPortalResult<ItemPropCollection>> callback, int idItem, bool isReadOnly, int idLanguage, int idArchetype) {
            ItemPropCollection.Criteria criteria = new ItemPropCollection.Criteria(idItem, isReadOnly, idLanguage, idArchetype);
            DataPortal.BeginFetch<ItemPropCollection>(criteria, callback);
        }

        /// <summary>
        /// Factory method. Synchronously creates a new <see cref="ItemPropCollection"/> object.
        /// </summary>
        public static ItemPropCollection New(int idItem, int idLanguage) {
            // int.MinValue as archetype means "no archetype", matching the check in FetchCore.
            return ItemPropCollection.New(new Criteria(idItem, false, idLanguage, int.MinValue));
        }

        /// <summary>
        /// Factory method. Asynchronously creates a new <see cref="ItemPropCollection"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="ItemPropCollection"/> object.</returns>
        public static System.Threading.Tasks.Task<ItemPropCollection> NewAsync(int idItem, int idLanguage) {
            return DataPortal.CreateAsync<ItemPropCollection>(new Criteria(idItem, false, idLanguage, int.MinValue));
        }

        /// <summary>
        /// Factory method. Synchronously loads an <see cref="ItemPropCollection"/> object.
        /// </summary>
        public static ItemPropCollection Get(int idItem, int idLanguage, int idArchetype) {
            return ItemPropCollection.Get(new ItemPropCollection.Criteria(idItem, false, idLanguage, idArchetype));
        }

        /// <summary>
        /// Factory method. Asynchronously loads an <see cref="ItemPropCollection"/> object.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="ItemPropCollection"/> object.</returns>
        public static System.Threading.Tasks.Task<ItemPropCollection> GetAsync(int idItem, int idLanguage, int idArchetype) {
            return DataPortal.FetchAsync<ItemPropCollection>(new Criteria(idItem , false, idLanguage, idArchetype));
        }

        /// <summary>
        /// Factory method. Synchronously loads an <see cref="ItemPropCollection"/> object.
        /// </summary>
        public static ItemPropCollection Get(int idItem, bool isReadOnly, int idLanguage, int idArchetype) {
            return ItemPropCollection.Get(new ItemPropCollection.Criteria(idItem, isReadOnly, idLanguage, idArchetype));
        }

        /// <summary>
        /// Factory method. Asynchronously loads an <see cref="ItemPropCollection"/> object.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="ItemPropCollection"/> object.</returns>
        public static System.Threading.Tasks.Task<ItemPropCollection> GetAsync(int idItem, bool isReadOnly, int idLanguage, int idArchetype) {
            return DataPortal.FetchAsync<ItemPropCollection>(new Criteria(idItem, isReadOnly, idLanguage, idArchetype));
        }

        private static ItemPropCollection New(Criteria criteria) {
            // On the server the object is built directly to avoid a second pass through the data
            // portal; elsewhere the portal routes the call.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                var collection = new ItemPropCollection();
                collection.Create(criteria);
                return collection;
            }
            return DataPortal.Create<ItemPropCollection>(criteria);
        }

        private static System.Threading.Tasks.Task<ItemPropCollection> NewAsync(Criteria criteria) {
            return DataPortal.CreateAsync<ItemPropCollection>(criteria);
        }

        private static ItemPropCollection Get(Criteria criteria) {
            // Same server shortcut as New: fetch in place instead of going through the data portal
            // again.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                var collection = new ItemPropCollection();
                collection.Fetch(criteria);
                return collection;
            }
            return DataPortal.Fetch<ItemPropCollection>(criteria);
        }

        private static System.Threading.Tasks.Task<ItemPropCollection> GetAsync(Criteria criteria) {
            return DataPortal.FetchAsync<ItemPropCollection>(criteria);
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPropCollection"/> class.
        /// </summary>
        /// <remarks> Do not use to create a Business object. Use factory methods instead.</remarks>
        private ItemPropCollection() { /* Require use of factory methods */ }

        #endregion

        #region State Management

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPropCollection"/> class.
        /// </summary>
        /// <remarks> Use in serialization only.</remarks>
        private ItemPropCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// SerializationInfo state values using clear text property names.
        /// </summary>
        /// <param name="info">SerializationInfo populated with the object.</param>
        protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info) {
            // The IDs are not registered properties, so they must be written by hand or they are
            // lost when the object crosses the portal.
            base.OnGetState(info);
            info.AddValue("_idItem", _idItem);
            info.AddValue("_idLanguage", _idLanguage);
            return;
        }

        /// <summary>
        /// SerializationInfo populated with the object.
        /// </summary>
        /// <param name="info">SerializationInfo with values to be used to fill the object using clear text property names.</param>
        protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info) {
            base.OnSetState(info);
            // Only keys that are present are read, so state written without them keeps the
            // int.MinValue defaults rather than throwing.
            var fields = info.GetNameSet();
            if (fields.Contains("_idItem")) _idItem = info.GetValue<int>("_idItem");
            if (fields.Contains("_idLanguage")) _idLanguage = info.GetValue<int>("_idLanguage");
            return;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Called when (DataPortal.Create) is called to carry out the request.
        /// </summary>
        /// <param name="criteria">The create criteria.</param>
        private void Create(Criteria criteria) {
            // A new collection stays empty; only the item and language are kept so that later
            // children and saves use them.
            _idItem = criteria.IDItem;
            _idLanguage = criteria.IDLanguage;
        }

        /// <summary>
        /// Called when (<see cref="DataPortal.Fetch"/>) is called to carry out the request.
        /// </summary>
        private void Fetch(ItemPropCollection.Criteria criteria)
        {
            this.FetchCore(criteria, ItemProp.Get);
        }

        private void FetchCore(ItemPropCollection.Criteria criteria, Func<DataMap, ItemProp> getChild) {
            _idItem = criteria.IDItem;
            _idLanguage = criteria.IDLanguage;

            // Capacity 3 leaves room for the optional IDArchetype added below.
            DataMap queryParams = new DataMap(3) { { "IDItem", criteria.IDItem }, { "IDLanguage", criteria.IDLanguage } };
            // The archetype filter is sent only when given; with int.MinValue the procedure gets
            // no IDArchetype parameter at all.
            if (criteria.IDArchetype != int.MinValue) queryParams.Add("IDArchetype", criteria.IDArchetype);
            this.Fetch("pItemProp_S", queryParams, getChild, -1);
            // Read-only is set after loading, since the children are added by Fetch first.
            this.IsReadOnly = criteria.IsReadOnly;

            // Only properties that report values trigger the second query; when none do, the value
            // collection is never loaded.
            var itemPropsWithValue = this.Where(p => p.HasValues).ToArray();
            if (itemPropsWithValue.Count() > 0) {
                // All values for the item and language come back in one batch and are split per
                // property below, instead of one query per property.
                var pvCollection = ItemPropValueCollection.Get(new ItemPropValueCollection.Criteria(true, _idItem, _idLanguage, criteria.IDArchetype));

                foreach (ItemProp itemPropWithValue in itemPropsWithValue) {
                    // Each property gets just the values whose IDProp matches its own; a property
                    // with no match gets an empty sequence.
                    itemPropWithValue.SetItemPropValueCollectionFromBatch(pvCollection.Where(p => p.IDProp == itemPropWithValue.IDProp));
                }
            }
        }

        /// <summary>
        /// Called when (DataPortal.Update) is called to save the object into the database.
        /// </summary>
        public void Update() {
            // Saves each property in turn; the transaction belongs to DataPortalUpdate, so calling
            // this directly runs without one.
            foreach (var item in this) {
                item.Update();
            }
        }

        #endregion

        #region DataPortal Hooks

        /// <summary>
        /// Called when (DataPortal.Create) is called to carry out the request.
        /// </summary>
        /// <param name="criteria">The create criteria.</param>
        protected override void DataPortalCreate(object criteria) {
            this.Create((Criteria)criteria);
        }

        /// <summary>
        /// Called when (DataPortal.Fetch) is called to carry out the request.
        /// </summary>
        /// <param name="criteria">The fetch criteria.</param>
        protected override void DataPortalFetch(object criteria) {
            this.Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Called when (DataPortal.Update) is called to carry out the request.
        /// </summary>
        protected override void DataPortalUpdate() {
            // All child saves share one transaction: any exception skips Complete, and disposing
            // the scope rolls every change back.
            using (var scope = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create()) {
                this.Update();
                scope.Complete();
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Criteria crosses the data portal, so it must stay serializable and keep the
        /// serialization constructor below.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria> {
            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            public int IDItem { get { return this.ReadProperty(IDItemProperty); } private set { this.LoadProperty(IDItemProperty, value); } }

            private static readonly IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            public bool IsReadOnly { get { return this.ReadProperty(IsReadOnlyProperty); } private set { this.LoadProperty(IsReadOnlyProperty, value); } }

            private static readonly IPropertyInfo<int> IDArchetypeProperty = RegisterProperty<int>(p => p.IDArchetype);
            public int IDArchetype { get { return this.ReadProperty(IDArchetypeProperty); } private set { this.LoadProperty(IDArchetypeProperty, value); } }

            private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
            public int IDLanguage { get { return this.ReadProperty(IDLanguageProperty); } private set { this.LoadProperty(IDLanguageProperty, value); } }

            public Criteria(int idItem, bool isReadOnly, int idLanguage, int idArchetype) {
                this.IDItem = idItem;
                this.IsReadOnly = isReadOnly;
                this.IDLanguage = idLanguage;
                this.IDArchetype = idArchetype;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        #endregion
    }
}
