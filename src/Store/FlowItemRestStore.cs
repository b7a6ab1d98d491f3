/*
 * Adds a store, an evaluation flag and store-location text to a flow item. IDStore comes from the
 * creation criteria or from copied flow data. Two flags, whether the store is evaluated and
 * whether it has locations, are looked up in the "StoreInfoDialX" container dial on first read and
 * then cached. Those flags feed StoreLocationRequired, the zero-price rule and the location
 * browser check. StoreLocation holds the text that the parent document writes after placement.
 * Validation requires a store for stock items and raises a warning when a required location is
 * missing.
 */
using System;
using System.Linq;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Validation;
using VELVITO.Library.Doc;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Store
{
    [Serializable]
    public abstract class FlowItemRestStore<T> : FlowItem<T>, IFlowItemRestStore
        where T : FlowItemRestStore<T>
    {
        /// <summary>
        /// Extends the base criteria with the store chosen for the new item; Create reads it back
        /// after base creation.
        /// </summary>
        [Serializable]
        protected new class Criteria : FlowItem<T>.Criteria
        {
            private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => ((Criteria)p).IDStore);

            public int IDStore
            {
                get { return ReadProperty(IDStoreProperty); }
                // The value is set only by the public constructor.
                private set { LoadProperty(IDStoreProperty, value); }
            }

            public Criteria(int idFlowParent, int idObjectType, int idDoc, int rowNumber, int idItem, int idUnitRole, int idTaxRule, DateTime vatDate, decimal amount, int idStore)
              : base(idFlowParent, idObjectType, idDoc, rowNumber, idItem, idUnitRole, idTaxRule, vatDate, amount)
            {
                IDStore = idStore;
            }

            protected Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Unlike the document's IDStore, the internal setter goes through SetProperty rather than
        /// LoadProperty.
        /// </summary>
        protected static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore,
                           BRATEREX.Library.Properties.Resources.FlowItemRestStore_IDStore,
                           new PropertyMetadata.Insert(false),
                           new PropertyMetadata.Update(false));
        /// <summary>
        /// Both flags are caches filled by the Resolve methods below, not loaded from data.
        /// </summary>
        protected static IPropertyInfo<bool> StoreHasEvalProperty = RegisterProperty<bool>(p => p.StoreHasEval,
                            new PropertyMetadata.Fetch(false),
                            new PropertyMetadata.Insert(false),
                            new PropertyMetadata.Update(false),
                            new PropertyMetadata.TrackStatus(false, false, false));
        protected static IPropertyInfo<bool> StoreHasLocationProperty = RegisterProperty<bool>(p => p.StoreHasLocation,
                            new PropertyMetadata.Fetch(false),
                            new PropertyMetadata.Insert(false),
                            new PropertyMetadata.Update(false),
                            new PropertyMetadata.TrackStatus(false, false, false));
        protected static IPropertyInfo<string> StoreLocationProperty = RegisterProperty<string>(p => p.StoreLocation,
                            BRATEREX.Library.Properties.Resources.FlowItemRestStore_StoreLocation,
                            new PropertyMetadata.Insert(false),
                            new PropertyMetadata.Update(false),
                            new PropertyMetadata.TrackStatus(false, true, false));

        public int IDStore
        {
            get { return ReadProperty(IDStoreProperty); }
            internal set { SetProperty(IDStoreProperty, value); }
        }
        public bool StoreHasEval
        {
            get
            {
                // Once cached the value is returned as is. While IDStore is int.MinValue the
                // result is false and nothing is cached.
                if (FieldManager.FieldHasValue(StoreHasEvalProperty))
                {
                    return ReadProperty(StoreHasEvalProperty);
                }
                return ResolveStoreHasEval();
            }
        }
        public bool StoreHasLocation
        {
            get
            {
                if (FieldManager.FieldHasValue(StoreHasLocationProperty))
                {
                    return ReadProperty(StoreHasLocationProperty);
                }
                return ResolveStoreHasLocation();
            }
        }
        internal bool ResolveStoreHasEval()
        {
            // A store missing from the dial counts as evaluated (true), whereas the location
            // lookup treats a missing store as having none. No change notification is raised here,
            // unlike ResolveStoreHasLocation.
            if (IDStore != int.MinValue)
            {
                StoreInfoDialEntry se = ((StoreInfoDial)GetContainerDial("StoreInfoDialX")).FirstOrDefault(p => p.ID == IDStore);
                LoadProperty(StoreHasEvalProperty, se == null ? true : se.IDStoreEval != int.MinValue);
                return ReadProperty(StoreHasEvalProperty);
            }
            return false;
        }
        internal bool ResolveStoreHasLocation()
        {
            // With HandleLocation false, the default here, the flag is cached as false without any
            // dial lookup.
            if (!HandleLocation)
            {
                LoadProperty(StoreHasLocationProperty, false);
                OnPropertyChanged(StoreHasLocationProperty.Name);
                return ReadProperty(StoreHasLocationProperty);
            }
            if (IDStore != int.MinValue)
            {
                StoreInfoDialEntry se = ((StoreInfoDial)GetContainerDial("StoreInfoDialX")).FirstOrDefault(p => p.ID == IDStore);
                LoadProperty(StoreHasLocationProperty, se == null ? false : se.IDContactLocationRoot != int.MinValue);
                OnPropertyChanged(StoreHasLocationProperty.Name);
                return ReadProperty(StoreHasLocationProperty);
            }
            return false;
        }
        protected virtual bool HandleLocation => false;

        /// <summary>
        /// True only for an unmodified item that has a parent document of the current owner branch
        /// and that needs a location.
        /// </summary>
        public virtual bool CanOpenFlowStoreLocationBrowser => !IsDirty && TryGetParent(out IDocBiz doc) && doc.IsCurrentOwnerBranch && StoreLocationRequired;
        public string StoreLocation
        {
            get { return ReadProperty(StoreLocationProperty); }
            set
            {
                // There is no equality check, so every assignment runs the rule and raises
                // notifications. Amount is notified as well as StoreLocation.
                LoadProperty(StoreLocationProperty, value);
                ValidationRules.CheckRules(StoreLocationProperty);
                OnPropertyChanged(StoreLocationProperty.Name);
                OnPropertyChanged(AmountProperty.Name);
            }
        }
        public virtual bool HasStoreLocation => !string.IsNullOrEmpty(StoreLocation);
        public virtual bool HasStoreLocationForDelete => HasStoreLocation;
        /// <summary>
        /// Sets the text without validation or notifications.
        /// </summary>
        public void LoadStoreLocation(string storeLocation)
        {
            LoadProperty(StoreLocationProperty, storeLocation);
        }
        /// <summary>
        /// A location is needed only for a nonzero amount of an item that is not a service, set or
        /// IsSadaChildItem item and whose store has locations.
        /// </summary>
        public virtual bool StoreLocationRequired => Amount != decimal.Zero && !IsServiceItem && !IsSetItem && !IsSadaChildItem && StoreHasLocation;
        public virtual int IDFlowRelated => int.MinValue;
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            ValidationRules.AddRule(ValidateIDStore, new RuleArgs(IDStoreProperty));
            // The location rule is added as a warning, while a missing store is an error.
            ValidationRules.AddRule(ValidateStoreLocation, new RuleArgs(StoreLocationProperty, RuleSeverity.Warning));
        }
        /// <summary>
        /// Service, set and IsSadaChildItem items pass even with IDStore int.MinValue. Every other
        /// item needs a store, and a target that is not a T passes.
        /// </summary>
        private static RuleResult ValidateIDStore(object target, RuleArgs e)
        {
            bool result = true;
            T t = target as T;
            if (t != null)
            {
                result = t.IsServiceItem || t.IsSetItem || t.IsSadaChildItem || t.IDStore != int.MinValue;
            }
            if (!result)
            {
                return RuleResult.Failure(BRATEREX.Library.Properties.Resources.FlowItemRestStore_IDStoreErrorText);
            }
            return (RuleResult)result;
        }
        private static RuleResult ValidateStoreLocation(object target, RuleArgs e)
        {
            bool result = true;
            T t = target as T;
            if (t != null)
            {
                // Flags only an existing, opened item that needs a location and has no text. New
                // or unopened items always pass.
                result = t.IsNew || !t.IsOpened || !t.StoreLocationRequired || !string.IsNullOrEmpty(t.StoreLocation);
            }
            return RuleResult.Invoke(result, e);
        }
        internal override void Copy(IFlowData flowData)
        {
            base.Copy(flowData);
            // Overwrites IDStore from the copied data after the base copy, through LoadProperty,
            // so no rule runs.
            LoadProperty(IDStoreProperty, flowData.IDStore);
        }
        protected override RuleResult ValidatePriceUnitNotEqualsZero(RuleArgs e)
        {
            bool result = true;
            // Items with ItemIDObjectType 2030 may have zero prices. For other items, a zero price
            // passes only when the store is not evaluated; a PriceUnitInclVAT of 0 on an evaluated
            // store fails. Other property names always pass.
            if (ItemIDObjectType != 2030)
            {
                if (e.PropertyName == nameof(PriceUnitInclVAT))
                {
                    result = PriceUnitInclVAT != decimal.Zero || !StoreHasEval;
                }
                else if (e.PropertyName == nameof(PriceUnitExclVAT))
                {
                    result = PriceUnitExclVAT != decimal.Zero || !StoreHasEval;
                }
            }
            return (RuleResult)result;
        }
        protected FlowItemRestStore(DataMap map) : base(map) { }
        protected FlowItemRestStore() { }
        protected FlowItemRestStore(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        protected override void Create(Flow<T>.Criteria criteria)
        {
            base.Create(criteria);
            // The parameter type is the base Criteria, so the criteria is cast down directly.
            // It must be this class's Criteria, or the cast throws.
            LoadProperty(IDStoreProperty, ((Criteria)criteria).IDStore);
        }
        internal override void Update()
        {
            // An unmodified item skips the base update entirely.
            if (!IsDirty) return;
            base.Update();
        }
    }
}
