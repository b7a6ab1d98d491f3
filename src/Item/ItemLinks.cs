/*
 * Gathers every link from one item, identified by item id and object type id, into five
 * ItemLinkCollection children: accessory, replacement, equivalent, displacement and
 * accessory-service. Create fills the children with empty collections and Fetch loads them, each
 * with its link type id. The accessory and accessory-service children share type 10 and are told
 * apart by a one-element int array. The parent keeps its children in step: setting IDItemFrom
 * pushes the id into all five, Update saves them inside a transaction scope, and the reload
 * methods replace one child with a copy fetched in the requested direction.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemLinks : BusinessBase<ItemLinks>, AvalancheX.Business.ObjectLogging.ILogChange
    {
        #region Business Properties

        #region IDItemFrom

        /// <summary>
        /// Forms the key together with IDObjectTypeFrom.
        /// </summary>
        private static IPropertyInfo<int> IDItemFromProperty = RegisterProperty<int>(p => p.IDItemFrom, new PropertyMetadata.Key());

        public int IDItemFrom
        {
            get { return ReadProperty<int>(IDItemFromProperty); }
            set
            {
                // The parent's own value is set first and then copied into every child, so all
                // five save against the same from-item. The children must already be loaded by
                // Create or Fetch before this setter runs.
                SetProperty<int>(IDItemFromProperty, value);

                ItemLinkAccessoryCollection.IDItemFrom = value;
                ItemLinkReplacementCollection.IDItemFrom = value;
                ItemLinkEquivalentCollection.IDItemFrom = value;
                ItemLinkDisplacementCollection.IDItemFrom = value;

                ItemLinkAccessoryServiceCollection.IDItemFrom = value;
            }
        }

        #endregion

        #region IDObjectTypeFrom

        /// <summary>
        /// Unlike IDItemFrom, this setter does not pass the new value on to the children.
        /// </summary>
        private static IPropertyInfo<int> IDObjectTypeFromProperty = RegisterProperty<int>(p => p.IDObjectTypeFrom, new PropertyMetadata.Key());

        public int IDObjectTypeFrom
        {
            get { return ReadProperty<int>(IDObjectTypeFromProperty); }
            set { SetProperty<int>(IDObjectTypeFromProperty, value);  }
        }

        #endregion

        #region ItemLinkAccessoryCollection

        /// <summary>
        /// Each of the five collection properties is read-only from outside. They are replaced only
        /// through LoadProperty in Create and Fetch, or through LoadPropertyAsync in
        /// ReloadItemLinkCollectionAsync.
        /// </summary>
        private static IPropertyInfo<ItemLinkCollection> ItemLinkAccessoryCollectionProperty = RegisterProperty<ItemLinkCollection>(p => p.ItemLinkAccessoryCollection);

        public ItemLinkCollection ItemLinkAccessoryCollection
        {
            get { return ReadProperty<ItemLinkCollection>(ItemLinkAccessoryCollectionProperty); }
        }

        #endregion

        #region ItemLinkReplacementCollection

        private static IPropertyInfo<ItemLinkCollection> ItemLinkReplacementCollectionProperty = RegisterProperty<ItemLinkCollection>(p => p.ItemLinkReplacementCollection);

        public ItemLinkCollection ItemLinkReplacementCollection
        {
            get { return ReadProperty<ItemLinkCollection>(ItemLinkReplacementCollectionProperty); }
        }

        #endregion

        #region ItemLinkEquivalentCollection

        private static IPropertyInfo<ItemLinkCollection> ItemLinkEquivalentCollectionProperty = RegisterProperty<ItemLinkCollection>(p => p.ItemLinkEquivalentCollection);

        public ItemLinkCollection ItemLinkEquivalentCollection
        {
            get { return ReadProperty<ItemLinkCollection>(ItemLinkEquivalentCollectionProperty); }
        }

        #endregion

        #region ItemLinkDisplacementCollection

        private static IPropertyInfo<ItemLinkCollection> ItemLinkDisplacementCollectionProperty = RegisterProperty<ItemLinkCollection>(p => p.ItemLinkDisplacementCollection);

        public ItemLinkCollection ItemLinkDisplacementCollection
        {
            get { return ReadProperty<ItemLinkCollection>(ItemLinkDisplacementCollectionProperty); }
        }

        #endregion

        #region ItemLinkAccessoryServiceCollection

        private static IPropertyInfo<ItemLinkCollection> ItemLinkAccessoryServiceCollectionProperty = RegisterProperty<ItemLinkCollection>(p => p.ItemLinkAccessoryServiceCollection);

        public ItemLinkCollection ItemLinkAccessoryServiceCollection
        {
            get { return ReadProperty(ItemLinkAccessoryServiceCollectionProperty); }
        }

        #endregion

        #endregion

        #region Reload

        /// <summary>
        /// Get Generic ItemLinkCollection Async
        /// </summary>
        /// <param name="obj"></param>
        public void ReloadItemLinkCollectionAsync(ItemLinkCollection obj, bool isReversed)
        {
            // The link type id of the passed collection decides which child to replace. Ids other
            // than 10, 20, 40 and 50 match no case, so nothing is reloaded.
            int idItemLinkType = obj.IDItemLinkType;
            switch (idItemLinkType)
            {
                case 10:
                    // Two children share type 10, so an Equals test against the accessory
                    // collection decides which one obj is. Any other type-10 collection is treated
                    // as the accessory-service child.
                    if (ItemLinkAccessoryCollection.Equals(obj))
                    {
                        // The new copy is requested with this object's key, its IsReadOnly state
                        // and the wanted direction. It keeps the same filter array as in Create
                        // and Fetch, and the change is then announced under the property's name.
                        LoadPropertyAsync(ItemLinkAccessoryCollectionProperty, () => { return ItemLinkCollection.GetAsync(idItemLinkType, IDItemFrom, IDObjectTypeFrom, IsReadOnly, isReversed, new int[] { 2001 }); });
                        OnPropertyChanged("ItemLinkAccessoryCollection");
                    }
                    else
                    {
                        LoadPropertyAsync(ItemLinkAccessoryServiceCollectionProperty, () => { return ItemLinkCollection.GetAsync(idItemLinkType, IDItemFrom, IDObjectTypeFrom, IsReadOnly, isReversed, new int[] { 2020 }); });
                        OnPropertyChanged("ItemLinkAccessoryServiceCollection");
                    }
                    break;
                case 20:
                    // Types 20, 40 and 50 each have only one child, so no identity check is
                    // needed, and the filter is null as it is in Fetch.
                    LoadPropertyAsync(ItemLinkReplacementCollectionProperty, () => { return ItemLinkCollection.GetAsync(idItemLinkType, IDItemFrom, IDObjectTypeFrom, IsReadOnly, isReversed, null); });
                    OnPropertyChanged("ItemLinkReplacementCollection");
                    break;
                case 40:
                    LoadPropertyAsync(ItemLinkDisplacementCollectionProperty, () => { return ItemLinkCollection.GetAsync(idItemLinkType, IDItemFrom, IDObjectTypeFrom, IsReadOnly, isReversed, null); });
                    OnPropertyChanged("ItemLinkDisplacementCollection");
                    break;
                case 50:
                    LoadPropertyAsync(ItemLinkEquivalentCollectionProperty, () => { return ItemLinkCollection.GetAsync(idItemLinkType, IDItemFrom, IDObjectTypeFrom, IsReadOnly, isReversed, null); });
                    OnPropertyChanged("ItemLinkEquivalentCollection");
                    break;
            }
        }

        /// <summary>
        /// This method helps optimize the reload calls
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isReversed"></param>
        /// <returns></returns>
        public bool CanReloadItemLinkCollection(ItemLinkCollection obj, bool isReversed)
        {
            // A reload is worth doing only when the direction changes and the child has no unsaved
            // edits. For example, a clean child with IsReversed false that is asked for true
            // returns true. The same child asked for false returns false, and so does a dirty
            // child. Unknown link types also return false.
            switch (obj.IDItemLinkType)
            {
                 
                case 10:
                    // Uses the same Equals test as the reload method to choose between the two
                    // type-10 children.
                    if (ItemLinkAccessoryCollection.Equals(obj)) { return ItemLinkAccessoryCollection.IsReversed != isReversed && !ItemLinkAccessoryCollection.IsDirty; }
                    else return ItemLinkAccessoryServiceCollection.IsReversed != isReversed && !ItemLinkAccessoryServiceCollection.IsDirty;

                case 20:
                    return ItemLinkReplacementCollection.IsReversed != isReversed && !ItemLinkReplacementCollection.IsDirty;
                case 40:
                    return ItemLinkDisplacementCollection.IsReversed != isReversed && !ItemLinkDisplacementCollection.IsDirty;
                case 50:
                    return ItemLinkEquivalentCollection.IsReversed != isReversed && !ItemLinkEquivalentCollection.IsDirty;

                default: return false;
            }
        }

        #endregion

        #region LogType

        public AvalancheX.Business.ObjectLogging.LogType LogType
        {
            // Reports Item as the category for change logging through ILogChange.
            get { return AvalancheX.Business.ObjectLogging.LogType.Item; }
        }
        #endregion

        #region Business Rules

        protected override void AddBusinessRules()
        {
        }

        #endregion

        #region Data Access

        #region Create
        /// <summary>
        /// The data portal passes the criteria as object, so the cast throws if any other criteria
        /// type arrives.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }
        #endregion

        #region Fetch
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion

        #region Update
        protected override void DataPortalUpdate()
        {
            // The transaction scope comes from the service provider. Complete is reached only
            // after Update returns, so if a child update throws, the scope is disposed without
            // being completed.
            using (var ctx = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                Update();

                ctx.Complete();
            }
        }
        #endregion

        protected override void DataPortalDeleteSelf()
        {
            using (var ctx = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                DeleteSelf();

                ctx.Complete();
            }
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Carries the item key and the read-only flag. All its setters are private and use
        /// LoadProperty, so the values are fixed by the constructor.
        /// </summary>
        [Serializable]
        sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Business Methods

            #region IDItemFrom

            private static IPropertyInfo<int> IDItemFromProperty = RegisterProperty<int>(p => p.IDItemFrom);

            public int IDItemFrom
            {
                get { return ReadProperty<int>(IDItemFromProperty); }
                private set { LoadProperty<int>(IDItemFromProperty, value); }
            }

            #endregion

            #region IDObjectTypeFrom

            private static IPropertyInfo<int> IDObjectTypeFromProperty = RegisterProperty<int>(p => p.IDObjectTypeFrom);

            public int IDObjectTypeFrom
            {
                get { return ReadProperty<int>(IDObjectTypeFromProperty); }
                private set { LoadProperty<int>(IDObjectTypeFromProperty, value); }
            }

            #endregion

            #region IsReadonly

            private static IPropertyInfo<bool> IsReadonlyProperty = RegisterProperty<bool>(p => p.IsReadonly);

            public bool IsReadonly
            {
                get { return ReadProperty<bool>(IsReadonlyProperty); }
                private set { LoadProperty<bool>(IsReadonlyProperty, value); }
            }

            #endregion

            #endregion

            #region Constructors

            public Criteria(int idItemFrom, int idObjectTypeFrom, bool isReadonly)
            {
                this.IDItemFrom = idItemFrom;
                this.IDObjectTypeFrom = idObjectTypeFrom;
                this.IsReadonly = isReadonly;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {

            }

            #endregion
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// On the client, Create runs in this process; in any other location, the data portal
        /// creates the object. New objects are always built with isReadonly false.
        /// </summary>
        public static ItemLinks New(int idItemFrom, int idObjectTypeFrom)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                var obj = new ItemLinks();
                obj.Create(new Criteria(idItemFrom, idObjectTypeFrom, false));
                return (obj);
            }
            else
            {
                return DataPortal.Create<ItemLinks>(new Criteria(idItemFrom, idObjectTypeFrom, false));
            }
        }

        public static Task<ItemLinks> NewAsync(int idItemFrom, int idObjectTypeFrom)
        {
            return DataPortal.CreateAsync<ItemLinks>(new Criteria(idItemFrom, idObjectTypeFrom, false));
        }

        /// <summary>
        /// This fetch is callback-based: the result arrives in the DataPortalResult handed to
        /// callback rather than as a return value.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemLinks>> callback, int idItemFrom, int idObjectTypeFrom)
        {
            DataPortal.BeginFetch<ItemLinks>(new Criteria(idItemFrom, idObjectTypeFrom, false), callback);
        }

        public static void Get(EventHandler<DataPortalResult<ItemLinks>> callback, int idItemFrom, int idObjectTypeFrom, bool isReadOnly)
        {
            DataPortal.BeginFetch<ItemLinks>(new Criteria(idItemFrom, idObjectTypeFrom, isReadOnly), callback);
        }

        /// <summary>
        /// Overloads without an isReadOnly parameter pass false.
        /// </summary>
        public static ItemLinks Get(int idItemFrom, int idObjectTypeFrom)
        {
            return Get(new Criteria(idItemFrom, idObjectTypeFrom, false));
        }

        public static Task<ItemLinks> GetAsync(int idItemFrom, int idObjectTypeFrom)
        {
            return DataPortal.FetchAsync<ItemLinks>(new Criteria(idItemFrom, idObjectTypeFrom, false));
        }

        public static ItemLinks Get(int idItemFrom, int idObjectTypeFrom, bool isReadOnly)
        {
            return Get(new Criteria(idItemFrom, idObjectTypeFrom, isReadOnly));
        }

        public static Task<ItemLinks> GetAsync(int idItemFrom, int idObjectTypeFrom, bool isReadOnly)
        {
            return DataPortal.FetchAsync<ItemLinks>(new Criteria(idItemFrom, idObjectTypeFrom, isReadOnly));
        }

        /// <summary>
        /// Follows the same client-or-portal split as New, but calls Fetch instead of Create.
        /// </summary>
        private static ItemLinks Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                var obj = new ItemLinks();
                obj.Fetch(criteria);

                return (obj);
            }
            else
            {
                return DataPortal.Fetch<ItemLinks>(criteria);
            }
        }

        private static Task<ItemLinks> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemLinks>(criteria);
        }
        #endregion

        #region Constructors
        private ItemLinks(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ItemLinks() 
        {
        }
        #endregion

        #region Data Access

        private void Create(Criteria criteria)
        {
            LoadProperty<int>(IDItemFromProperty, criteria.IDItemFrom);
            LoadProperty<int>(IDObjectTypeFromProperty, criteria.IDObjectTypeFrom);

            // Each child starts empty for this item. The accessory and accessory-service children
            // both use type 10 and differ only in their int array, 2001 versus 2020.
            LoadProperty<ItemLinkCollection>(ItemLinkAccessoryCollectionProperty, ItemLinkCollection.New(10, criteria.IDItemFrom, criteria.IDObjectTypeFrom, new int[] { 2001 }));
            LoadProperty<ItemLinkCollection>(ItemLinkReplacementCollectionProperty, ItemLinkCollection.New(20, criteria.IDItemFrom, criteria.IDObjectTypeFrom, null));
            LoadProperty<ItemLinkCollection>(ItemLinkEquivalentCollectionProperty, ItemLinkCollection.New(50, criteria.IDItemFrom, criteria.IDObjectTypeFrom, null));
            LoadProperty<ItemLinkCollection>(ItemLinkDisplacementCollectionProperty, ItemLinkCollection.New(40, criteria.IDItemFrom, criteria.IDObjectTypeFrom, null));

            LoadProperty<ItemLinkCollection>(ItemLinkAccessoryServiceCollectionProperty, ItemLinkCollection.New(10, criteria.IDItemFrom, criteria.IDObjectTypeFrom, new int[] { 2020 }));

            // Unlike Fetch, no MarkOld call follows here.
            IsReadOnly = criteria.IsReadonly;
        }

        private void Fetch(Criteria criteria)
        {
            LoadProperty<int>(IDItemFromProperty, criteria.IDItemFrom);
            LoadProperty<int>(IDObjectTypeFromProperty, criteria.IDObjectTypeFrom);

            // All five children are loaded with both boolean flags set to false, whatever
            // IsReadonly the criteria hold. The criteria flag only sets this object's IsReadOnly
            // further down.
            LoadProperty<ItemLinkCollection>(ItemLinkAccessoryCollectionProperty, ItemLinkCollection.Get(10, criteria.IDItemFrom, criteria.IDObjectTypeFrom, false, false, new int[] { 2001 }));
            LoadProperty<ItemLinkCollection>(ItemLinkReplacementCollectionProperty, ItemLinkCollection.Get(20, criteria.IDItemFrom, criteria.IDObjectTypeFrom, false, false, null));
            LoadProperty<ItemLinkCollection>(ItemLinkEquivalentCollectionProperty, ItemLinkCollection.Get(50, criteria.IDItemFrom, criteria.IDObjectTypeFrom, false, false, null));
            LoadProperty<ItemLinkCollection>(ItemLinkDisplacementCollectionProperty, ItemLinkCollection.Get(40, criteria.IDItemFrom, criteria.IDObjectTypeFrom, false, false, null));

            LoadProperty<ItemLinkCollection>(ItemLinkAccessoryServiceCollectionProperty, ItemLinkCollection.Get(10, criteria.IDItemFrom, criteria.IDObjectTypeFrom, false, false, new int[] { 2020 }));

            IsReadOnly = criteria.IsReadonly;

            // Called only after every child and the flag are loaded, so the finished object is
            // marked old.
            MarkOld();
        }

        internal void Update()
        {
            // A parent that is not dirty skips all child saves. Otherwise the children save one by
            // one in this fixed order and the parent is then marked old. An exception in a child
            // stops the remaining saves and skips MarkOld.
            if (!IsDirty) return;

            ItemLinkAccessoryCollection.Update();
            ItemLinkReplacementCollection.Update();
            ItemLinkEquivalentCollection.Update();
            ItemLinkDisplacementCollection.Update();
            ItemLinkAccessoryServiceCollection.Update();

            MarkOld();
        }

        internal void DeleteSelf()
        {
        }

        #endregion
    }
}
