/*
 * Adds store selection and store-location tracking to a document whose rows are flow items. Before
 * the flows are fetched, or before a new document is created, FetchStoreInfo loads the owner
 * branch's store list and preselects a default store into IDStore. StoreHasLocation is resolved on
 * first read from the "StoreInfoDialX" container dial and then cached in a property. The location
 * members cast every item in FlowCollection to IFlowItemRestStore, so each item must implement
 * that interface. RefreshFlowStoreLocation writes location browser results back into each item's
 * StoreLocation text.
 */
using System;
using AvalancheX.Business;
using VELVITO.Library.Doc;
using System.Linq;
using System.Collections.Generic;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Store
{
    [Serializable]
    public abstract class DocStore<T, C, B> : DocBiz<T, C, B>, IDocStore
        where T : FlowItemCollection<T, C>
        where C : FlowItem<C>
        where B : DocBizCond
    {
        /// <summary>
        /// Holds the store list loaded by FetchStoreInfo; the three filtered views below read from
        /// it.
        /// </summary>
        protected static IPropertyInfo<StoreInfoCollection> StoreInfoCollectionProperty = RegisterProperty<StoreInfoCollection>(p => ((DocStore<T, C, B>)p).StoreInfoCollection);
        /// <summary>
        /// Its metadata turns off Fetch, Insert and Update; within this class it is set only by
        /// FetchStoreInfo, SetDefaultIDStore and the IDStore setter.
        /// </summary>
        protected static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => ((DocStore<T, C, B>)p).IDStore,
                            BRATEREX.Library.Properties.Resources.DocStore_IDStore,
                            new PropertyMetadata.Fetch(false),
                            new PropertyMetadata.Insert(false),
                            new PropertyMetadata.Update(false));
        /// <summary>
        /// Cache for StoreHasLocation, filled on first read by ResolveStoreHasLocation rather than
        /// loaded with the document.
        /// </summary>
        protected static IPropertyInfo<bool> StoreHasLocationProperty = RegisterProperty<bool>(p => ((DocStore<T, C, B>)p).StoreHasLocation,
                            new PropertyMetadata.Fetch(false),
                            new PropertyMetadata.Insert(false),
                            new PropertyMetadata.Update(false),
                            new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// These virtual values are passed to StoreInfoCollection.Get in FetchStoreInfo;
        /// AllowStoreDescriptorType also limits which entry can become the default store.
        /// </summary>
        protected virtual bool AllowStoreWithoutEval => false;
        protected virtual bool AllowStoreDescriptorType => true;
        protected virtual int IDStoreRole => int.MinValue;

        public StoreInfoCollection StoreInfoCollection => ReadProperty(StoreInfoCollectionProperty);
        /// <summary>
        /// Each view keeps the entries of one role (10, 20 or 30) plus any entry whose IDStore is
        /// int.MinValue, so such an entry shows in all three views.
        /// </summary>
        public IEnumerable<StoreInfo> StoreInfoCollectionDispo => ReadProperty(StoreInfoCollectionProperty).Where(i => i.IDStoreRole == 10 || i.IDStore == int.MinValue);
        public IEnumerable<StoreInfo> StoreInfoCollectionStoreDiff => ReadProperty(StoreInfoCollectionProperty).Where(i => i.IDStoreRole == 20 || i.IDStore == int.MinValue);
        public IEnumerable<StoreInfo> StoreInfoCollectionEvalDiff => ReadProperty(StoreInfoCollectionProperty).Where(i => i.IDStoreRole == 30 || i.IDStore == int.MinValue);
        public int IDStore
        {
            get { return ReadProperty(IDStoreProperty); }
            set
            {
                // Assigning the current value does nothing: no rule check and no change
                // notification.
                if (!ReadProperty(IDStoreProperty).Equals(value))
                {
                    LoadProperty(IDStoreProperty, value);
                    ValidationRules.CheckRules(IDStoreProperty);
                    OnPropertyChanged(IDStoreProperty.Name);
                }
            }
        }
        /// <summary>
        /// Takes the first role-10 entry flagged IsDefault, otherwise the first role-10 entry at
        /// all. When AllowStoreDescriptorType is false, only entries with IDStoreDescriptorType
        /// int.MinValue qualify. A list with only role-20 entries yields null.
        /// </summary>
        private StoreInfo GetDefaultStoreInfo(StoreInfoCollection storeInfoCollection) =>
            storeInfoCollection.FirstOrDefault(i => i.IDStoreRole == 10 && (AllowStoreDescriptorType || i.IDStoreDescriptorType == int.MinValue) && i.IsDefault) ??
            storeInfoCollection.FirstOrDefault(i => i.IDStoreRole == 10 && (AllowStoreDescriptorType || i.IDStoreDescriptorType == int.MinValue));

        public void SetDefaultIDStore()
        {
            // Does nothing until the store list is loaded. It assigns through the public setter,
            // so rules and notifications run, unlike the LoadProperty call in FetchStoreInfo.
            if (FieldManager.FieldHasValue(StoreInfoCollectionProperty))
            {
                StoreInfo storeInfo = GetDefaultStoreInfo(StoreInfoCollection);
                if (storeInfo != null)
                {
                    IDStore = storeInfo.IDStore;
                }
            }
        }
        public bool IDStoreHasLocation
        {
            get
            {
                // A store that is not in the dial counts as having no location.
                StoreInfoDialEntry se = ((StoreInfoDial)GetContainerDial("StoreInfoDialX")).FirstOrDefault(p => p.ID == IDStore);
                return se != null && se.IDContactLocationRoot != int.MinValue;
            }
        }
        public bool StoreHasLocation
        {
            get
            {
                // The cached value wins once present. While IDStore is int.MinValue nothing is
                // cached, so every read resolves again.
                if (FieldManager.FieldHasValue(StoreHasLocationProperty))
                {
                    return ReadProperty(StoreHasLocationProperty);
                }
                return ResolveStoreHasLocation();
            }
        }
        protected bool ResolveStoreHasLocation()
        {
            // Without location handling the cache is fixed to false. HandleLocation is internal,
            // so only types in this assembly can turn it on.
            if (!HandleLocation)
            {
                LoadProperty(StoreHasLocationProperty, false);
                OnPropertyChanged(StoreHasLocationProperty.Name);
                return ReadProperty(StoreHasLocationProperty);
            }
            if (IDStore != int.MinValue)
            {
                LoadProperty(StoreHasLocationProperty, IDStoreHasLocation);
                OnPropertyChanged(StoreHasLocationProperty.Name);
                return ReadProperty(StoreHasLocationProperty);
            }
            return false;
        }
        internal virtual bool HandleLocation => false;

        /// <summary>
        /// The browser opens only for an unmodified document of the current owner branch whose
        /// store has locations and which has at least one loaded flow.
        /// </summary>
        public bool CanOpenFlowStoreLocationBrowser => !IsDirty && IsCurrentOwnerBranch && StoreHasLocation && FieldManager.FieldHasValue(FlowCollectionProperty) && FlowCollection.Count > 0;
        public virtual bool FlowStoreLocationBrowserRemoveOnly => false;
        /// <summary>
        /// Default hooks: nothing needs to run before the browser, and opening continues.
        /// </summary>
        public virtual bool HasOpenFlowStoreLocationBrowserBefore(int[] idFlowList) => false;
        public virtual OpenFlowStoreLocationBrowserBeforeState OpenFlowStoreLocationBrowserBefore(int[] idFlowList, bool generateLocation = true)
        {
            return OpenFlowStoreLocationBrowserBeforeState.Continue;
        }
        public virtual void RefreshFlowStoreLocation(FlowStoreLocationCollection placed, FlowStoreLocationCollection toBePlaced, int[] idFlowList)
        {
            // Clearing runs before placing, so a flow found in both lists ends with its placed
            // text. Flows in neither list keep their text. Groups whose IDFlow matches no item ID
            // are skipped.
            if (toBePlaced != null)
            {
                foreach (var ac in toBePlaced.GroupBy(p => p.IDFlow))
                {
                    IFlowItemRestStore f = FlowCollection.Cast<IFlowItemRestStore>().FirstOrDefault(p => p.ID == ac.Key);
                    if (f != null) { f.StoreLocation = string.Empty; }
                }
            }
            if (placed != null)
            {
                foreach (var ac in placed.GroupBy(p => p.IDFlow))
                {
                    IFlowItemRestStore f = FlowCollection.Cast<IFlowItemRestStore>().FirstOrDefault(p => p.ID == ac.Key);
                    // Writes one comma-joined entry per placement, with the amount truncated to an
                    // integer. For example, placements of 3.7 at A1 and 2 at B2 give "3 - A1,2 -
                    // B2".
                    if (f != null) { f.StoreLocation = string.Join(",", ac.Select(p => string.Format("{0} - {1}", (int)p.Amount, p.LocationCode))); }                    
                }
            }
        }
        public virtual void AddFlowStoreLocationBrowserParameters(int[] idFlowList, Dictionary<string, object> parameters)
        {
        }
        /// <summary>
        /// Each of these scans every flow. The third is true when any flow needs a location but has
        /// none.
        /// </summary>
        public bool HasStoreLocationAnyFlow => FlowCollection.Cast<IFlowItemRestStore>().Any(p => p.HasStoreLocation);
        public bool HasStoreLocationAnyFlowForDelete => FlowCollection.Cast<IFlowItemRestStore>().Any(p => p.HasStoreLocationForDelete);
        public bool HasNotStoreLocationAnyFlow => FlowCollection.Cast<IFlowItemRestStore>().Any(p => p.StoreLocationRequired && !p.HasStoreLocation);

        protected DocStore() { }
        protected DocStore(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Loads the list for the branch using this class's role and flags, then preselects the
        /// default store. LoadProperty skips validation and change notification. If no entry
        /// qualifies, IDStore keeps its current value.
        /// </summary>
        protected void FetchStoreInfo(int idOwnerBranch)
        {
            StoreInfoCollection sic = StoreInfoCollection.Get(idOwnerBranch, IDStoreRole, AllowStoreWithoutEval, AllowStoreDescriptorType, true);
            LoadProperty(StoreInfoCollectionProperty, sic);
            StoreInfo storeInfo = GetDefaultStoreInfo(sic);
            if (storeInfo != null)
            {
                LoadProperty(IDStoreProperty, storeInfo.IDStore);
            }
        }

        /// <summary>
        /// Runs FetchStoreInfo with the document's own IDOwnerBranch at the hook that comes before
        /// fetching the flow collection.
        /// </summary>
        protected override void FetchFlowCollectionBefore()
        {
            FetchStoreInfo(IDOwnerBranch);
        }
        protected override void Create(VELVITO.Library.Doc.Doc.Criteria criteria)
        {
            // A new document gets the store list for the criteria's branch before base creation
            // runs.
            FetchStoreInfo(criteria.IDOwnerBranch);
            base.Create(criteria);
        }
        protected override void Fetch(FetchCriteria fetchCriteria)
        {
            base.Fetch(fetchCriteria);
        }
    }
}
