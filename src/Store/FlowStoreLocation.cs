/*
 * Holds one store-location line of a flow: an amount booked at a contact location, optionally tied
 * to a store ident, and checked against AmountLeft. When AmountLeft is zero or above, the amount
 * may run from 0 up to AmountLeft. When AmountLeft is negative, the amount may run from a floor up
 * to 0, and the floor can be tightened by the free amount already at the chosen location. Changing
 * Amount, the location or the ident runs OnAmountChanged, which validates the amount, sends the
 * difference to FlowStoreLocationUpdate and notifies the parent collection. Location and ident
 * lookup lists are built lazily from ItemLocations, and Update persists dirty lines through two
 * stored procedures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AvalancheX;
using AvalancheX.Validation;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;
using VELVITO.Library.Core;
using VECTON.Library.Properties;

namespace VELVITO.Library.Store
{
    /// <summary>
    /// Throughout the class int.MinValue marks an unset id and decimal.MinValue an unset amount, so
    /// those values are tested instead of null.
    /// </summary>
    [Serializable()]
    public sealed class FlowStoreLocation : AvalancheX.BusinessBase<FlowStoreLocation>
    {
        protected override void AddBusinessRules()
        {
            // Only Amount has a rule; the id setters re-run it with CheckRules(AmountProperty)
            // when OnAmountChanged rejects the amount under the new location or ident.
            ValidationRules.AddRule(AmountValidation, new RuleArgs(AmountProperty));
        }

        /// <summary>
        /// Uses AmountValid for the pass or fail decision, then builds a message that names the
        /// allowed range for the line's mode.
        /// </summary>
        private static RuleResult AmountValidation(object target, RuleArgs e)
        {
            FlowStoreLocation source = (FlowStoreLocation)target;

            if (!source.AmountValid(source.Amount, source.IDContactLocation, source.IDStoreIdent))
            {
                // AmountLeft above zero is the input case, so the message gives 0 to AmountLeft.
                // AmountLeft of exactly 0 falls through to the output message below, whose range
                // is then 0 to 0.
                if (source.AmountLeft > 0) return RuleResult.Failure(string.Format(AvalancheX.Properties.Resources.MinValueRule, AmountProperty.FriendlyName, 0M.ToString("N2")) + ", " + string.Format(AvalancheX.Properties.Resources.MaxValueRule, AmountProperty.FriendlyName, source.AmountLeft.ToString("N2")));

                // Repeats the floor computation of AmountValid on the current property values, so
                // the message names the bound that was checked. Example: AmountLeft -10,
                // AmountStore 0, a location set and a matching ItemLocations entry with AmountFree
                // 4; -4 > -10, so the message minimum becomes -4.00.
                decimal minValue = source.AmountLeft;

                if (source.AmountStore == 0 && source.IDContactLocation != int.MinValue)
                {
                    if (source.IDIdentType == int.MinValue || source.IDStoreIdent != int.MinValue)
                    {
                        StoreLocationDescrQueue existingStore = source.ItemLocations.FirstOrDefault(p => p.IDContactLocation == source.IDContactLocation && p.IDStoreIdent == source.IDStoreIdent);
                        if (existingStore != null && -existingStore.AmountFree > minValue)
                        {
                            minValue = -existingStore.AmountFree;
                        }
                    }
                }

                return RuleResult.Failure(
                    string.Format(AvalancheX.Properties.Resources.MinValueRule, AmountProperty.FriendlyName, minValue.ToString("N2")) + ", " +
                    string.Format(AvalancheX.Properties.Resources.MaxValueRule, AmountProperty.FriendlyName, 0M.ToString("N2")));
            }

            return (RuleResult)true;
        }

        /// <summary>
        /// Factory for a row already read from the store; the private constructor fetches it and
        /// marks it old.
        /// </summary>
        internal static FlowStoreLocation Get(DataMap map)
        {
            return new FlowStoreLocation(map);
        }

        /// <summary>
        /// Location lookup cached by GetLocationDial; it is not serialized, so it is rebuilt on
        /// first use after deserialization.
        /// </summary>
        [NonSerialized]
        ContactLocationDial _locationDial;
        /// <summary>
        /// Ident lookup for the current location, rebuilt by SetIdentDial whenever
        /// IDContactLocation changes and lazily after deserialization.
        /// </summary>
        [NonSerialized]
        List<Tuple<int, string>> _identDial;

        private static readonly IPropertyInfo<int> IDFlowStoreProperty = RegisterProperty<int>(p => p.IDFlowStore, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDFlowStore
        {
            get { return this.ReadProperty(IDFlowStoreProperty); }
        }

        private static readonly IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        public int IDFlow
        {
            get { return this.ReadProperty(IDFlowProperty); }
        }

        private static readonly IPropertyInfo<int> IDFlowStoreTypeProperty = RegisterProperty<int>(p => p.IDFlowStoreType, Resources.FlowStoreData_IDFlowStoreType);
        public int IDFlowStoreType
        {
            get { return this.ReadProperty(IDFlowStoreTypeProperty); }
        }

        private static readonly IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore, Resources.DocStore_IDStore);
        public int IDStore
        {
            get { return this.ReadProperty(IDStoreProperty); }
        }

        /// <summary>
        /// Amount already stored for this line; Amount minus AmountStore is the difference sent to
        /// FlowStoreLocationUpdate and to pFlowStoreLocation_IUD.
        /// </summary>
        private static readonly IPropertyInfo<decimal> AmountStoreProperty = RegisterProperty<decimal>(p => p.AmountStore, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public decimal AmountStore
        {
            get { return this.ReadProperty(AmountStoreProperty); }
        }

        private static readonly IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount, Resources.FlowStoreLocation_Amount);
        public decimal Amount
        {
            get { return this.ReadProperty(AmountProperty); }
            set
            {
                // The unset marker decimal.MinValue is stored as 0.
                if (value == decimal.MinValue) value = 0;

                if (Amount != value)
                {
                    // OnAmountChanged runs before SetProperty, with the difference from
                    // AmountStore. For example, AmountStore 5 and a new value of 8 send 3. Its
                    // boolean result is ignored here, unlike in the id setters.
                    this.OnAmountChanged(value, value - this.AmountStore, this.IDContactLocation, this.IDStoreIdent, this.StoreIdent);
                    this.SetProperty(AmountProperty, value);
                }
            }
        }

		/// <summary>
		/// The sign selects the mode used by AmountValid and the dials: zero or above is the input
		/// range 0..AmountLeft, and below zero is the output range floor..0.
		/// </summary>
		private static readonly IPropertyInfo<decimal> AmountLeftProperty = RegisterProperty<decimal>(p => p.AmountLeft, Resources.FlowStoreLocation_AmountLeft, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public decimal AmountLeft
		{
			get { return this.ReadProperty(AmountLeftProperty); }
		}

        private static readonly IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, VECTON.Library.Properties.Resources.Item_IDUnit);
        public int IDUnit
        {
            get { return this.ReadProperty(IDUnitProperty); }
        }

        private static readonly IPropertyInfo<int> IDStoreDescriptorProperty = RegisterProperty<int>(p => p.IDStoreDescriptor, VECTON.Library.Properties.Resources.StoreInCancelFlowDataStore_StoreDescriptorName);
        public int IDStoreDescriptor
        {
            get { return this.ReadProperty(IDStoreDescriptorProperty); }
        }

        private static readonly IPropertyInfo<string> StoreDescriptorNameProperty = RegisterProperty<string>(p => p.StoreDescriptorName, VECTON.Library.Properties.Resources.StoreInCancelFlowDataStore_StoreDescriptorName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string StoreDescriptorName
        {
            get { return this.ReadProperty(StoreDescriptorNameProperty); }
        }

        private static readonly IPropertyInfo<int> IDContactLocationProperty = RegisterProperty<int>(p => p.IDContactLocation, Resources.FlowItemRestStore_StoreLocation, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDContactLocation
        {
            get { return this.ReadProperty(IDContactLocationProperty); }
            set
            {
                if (IDContactLocation != value)
                {
                    // Checks the current Amount against the new location before storing it. On
                    // rejection the new location is still stored and the Amount rule is re-checked
                    // afterwards.
                    bool amountAccepted = this.OnAmountChanged(this.Amount, this.Amount - this.AmountStore, value, this.IDStoreIdent, this.StoreIdent);

                    // Ident choices depend on the location, so the list is rebuilt for the
                    // incoming value and a PropertyChanged for IdentDial is raised.
                    this.ResetIdentDial(value);
                    this.SetProperty(IDContactLocationProperty, value);

                    if (!amountAccepted)
                        this.ValidationRules.CheckRules(AmountProperty);
                }
            }
        }

        private static readonly IPropertyInfo<string> LocationCodeProperty = RegisterProperty<string>(p => p.LocationCode, Resources.FlowItemRestStore_StoreLocation, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string LocationCode
        {
            get { return this.ReadProperty(LocationCodeProperty); }
        }

        private static readonly IPropertyInfo<int> LocationUsageFlagProperty = RegisterProperty<int>(p => p.LocationUsageFlag, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int LocationUsageFlag
        {
            get { return this.ReadProperty(LocationUsageFlagProperty); }
        }

        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, Resources.FlowItem_IDItem);
        public int IDItem
        {
            get { return this.ReadProperty(IDItemProperty); }
        }

        private static readonly IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(p => p.ItemCode, Resources.FlowItem_ItemCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string ItemCode
        {
            get { return this.ReadProperty(ItemCodeProperty); }
        }

        private static readonly IPropertyInfo<string> ItemNameProperty = RegisterProperty<string>(p => p.ItemName, Resources.FlowItem_ItemName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string ItemName
        {
            get { return this.ReadProperty(ItemNameProperty); }
        }

        private static readonly IPropertyInfo<string> ItemBarCodeProperty = RegisterProperty<string>(p => p.ItemBarCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string ItemBarCode
        {
            get { return this.ReadProperty(ItemBarCodeProperty); }
        }

        private static readonly IPropertyInfo<int> IDFlowStoreSourceProperty = RegisterProperty<int>(p => p.IDFlowStoreSource, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDFlowStoreSource
        {
            get { return this.ReadProperty(IDFlowStoreSourceProperty); }
        }

        private static readonly IPropertyInfo<string> FlowUsageProperty = RegisterProperty<string>(p => p.FlowUsage, Resources.ContactLocation_UsageFlag, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        public string FlowUsage
        {
            get { return this.ReadProperty(FlowUsageProperty); }
            set
            {
                // Unlike the other setters, this one goes through LoadProperty and raises the
                // change notification itself.
                this.LoadProperty(FlowUsageProperty, value);
                this.OnPropertyChanged(FlowUsageProperty.Name);
            }
        }

        private static readonly IPropertyInfo<int> IDStoreIdentProperty = RegisterProperty<int>(p => p.IDStoreIdent, Resources.FlowStoreLocation_StoreIdent);
        public int IDStoreIdent
        {
            get { return this.ReadProperty(IDStoreIdentProperty); }
            set
            {
                if (this.IDStoreIdent != value)
                {
                    // Same pattern as the location setter: the new ident is validated first,
                    // stored regardless, and the rule is re-checked if it was rejected.
                    bool amountAccepted = this.OnAmountChanged(this.Amount, this.Amount - this.AmountStore, this.IDContactLocation, value, this.StoreIdent);

                    this.SetProperty(IDStoreIdentProperty, value);
                    if (!amountAccepted)
                        this.ValidationRules.CheckRules(AmountProperty);
                }
            }
        }

        private static readonly IPropertyInfo<string> StoreIdentProperty = RegisterProperty<string>(p => p.StoreIdent, Resources.FlowStoreLocation_StoreIdent);
        public string StoreIdent
        {
            get { return this.ReadProperty(StoreIdentProperty); }
            set
            {
                if (this.StoreIdent != value)
                {
                    // The ident text counts as a chosen ident in OnAmountChanged even when
                    // IDStoreIdent is unset.
                    bool amountAccepted = this.OnAmountChanged(this.Amount, this.Amount - this.AmountStore, this.IDContactLocation, this.IDStoreIdent, value);

                    this.SetProperty(StoreIdentProperty, value);
                    if (!amountAccepted)
                        this.ValidationRules.CheckRules(AmountProperty);
                }
            }
        }

        private static readonly IPropertyInfo<int> IDIdentTypeProperty = RegisterProperty<int>(p => p.IDIdentType);
        public int IDIdentType
        {
            get { return this.ReadProperty(IDIdentTypeProperty); }
        }

        private static readonly IPropertyInfo<StoreLocationDescrQueueCollection> ItemLocationsProperty = RegisterProperty<StoreLocationDescrQueueCollection>(p => p.ItemLocations);
        public StoreLocationDescrQueueCollection ItemLocations
        {
            get
            {
                if (!FieldManager.FieldHasValue(ItemLocationsProperty))
                {
                    // Loaded on first read for this store, unit and item, with int.MinValue as the
                    // last argument; Fetch makes the same call up front for some lines.
                    this.LoadProperty(ItemLocationsProperty, StoreLocationDescrQueueCollection.Get(this.IDStore, this.IDUnit, this.IDItem, int.MinValue));
                }
                return this.ReadProperty(ItemLocationsProperty);
            }
        }

        public ContactLocationDial LocationDial
        {
            // Goes through the cache with an empty entry requested, so after the first build it
            // returns whatever GetLocationDial stored.
            get { return this.GetLocationDial(true); }
        }

        /// <summary>
        /// Builds a fresh dial on every call and never touches _locationDial.
        /// </summary>
        public ContactLocationDial GetLocationDialNoCache(ContactLocationUsageFlag usageFlagPriority = ContactLocationUsageFlag.None, bool nameEqAmountCode = false)
        {
            ContactLocationDial result;
            // The shared dial is taken from the container under a fixed key; the result is derived
            // from it.
            ContactLocationDial cache = this.GetContainerDial("ContactLocationDialX") as ContactLocationDial;
            // In input mode every location of the store is offered, with no empty entry. In output
            // mode only locations where ItemLocations has stock are offered.
            if (this.AmountLeft >= 0)
                result = cache.GetLocationsForStore(this.IDStore, 0, false, null);
            else
                result = cache.GetLocationsForItem(
                    this.IDStore,
                    this.ItemLocations.GroupBy(p => p.IDContactLocation).Select(p => 
                        new Tuple<int, string, string, int, int>(
                            p.Key,
                            p.First().LocationCode,
                            nameEqAmountCode ? ((int)p.Sum(l => l.AmountFree)).ToString() + " - " + p.First().LocationCode : p.First().LocationCode, 
                            p.First().LocationSort, 
                            p.First().LocationUsageFlag)
                        ),
                    0, 
                    false, 
                    (int)usageFlagPriority);
            return result;
        }

        public ContactLocationDial GetLocationDial(bool addEmpty = true, ContactLocationUsageFlag usageFlagPriority = ContactLocationUsageFlag.None)
        {
            // Built only on the first call, so addEmpty and usageFlagPriority on later calls have
            // no effect.
            if (this._locationDial == null)
            {
                ContactLocationDial cache = this.GetContainerDial("ContactLocationDialX") as ContactLocationDial;

                if (this.AmountLeft >= 0)
                    this._locationDial = cache.GetLocationsForStore(
                        this.IDStore,
                        0,
                        addEmpty,
                        null);
                else
                    this._locationDial = cache.GetLocationsForItem(
                        this.IDStore,
                        this.ItemLocations.GroupBy(p => p.IDContactLocation).Select(p =>
                            new Tuple<int, string, string, int, int>(
                                p.Key,
                                ((int)p.Sum(l => l.AmountFree)).ToString() + " - " + p.First().LocationCode,
                                ((int)p.Sum(l => l.AmountFree)).ToString() + " - " + p.First().LocationCode,
                                p.First().LocationSort,
                                p.First().LocationUsageFlag)
                            ),
                        0,
                        addEmpty,
                        (int)usageFlagPriority);
            }

            return this._locationDial;
        }

        public List<Tuple<int, string>> IdentDial
        {
            get
            {
                return GetIdentDial();
            }
        }

        /// <summary>
        /// Called from the IDContactLocation setter with the incoming value, before the property
        /// itself changes.
        /// </summary>
        private void ResetIdentDial(int idContactLocation)
        {
            SetIdentDial(idContactLocation);
            OnPropertyChanged("IdentDial");
        }

        private void SetIdentDial(int idContactLocation)
        {
            _identDial = new List<Tuple<int, string>>();

            // The first entry is the null choice keyed by int.MinValue, so an unset IDStoreIdent
            // still matches an entry.
            _identDial.Add(new Tuple<int, string>(int.MinValue, AvalancheX.Properties.Resources.NullValueItemName));
            
            // Idents are listed only when both a location and an ident type are set. Each entry
            // shows its free amount truncated to an integer, so 3.9 shows as "3".
            if (idContactLocation != int.MinValue && IDIdentType != int.MinValue)
            {
                _identDial.AddRange(this.ItemLocations.Where(p => p.IDContactLocation == idContactLocation)
                    .Select(p => new Tuple<int, string>(p.IDStoreIdent, ((int)p.AmountFree).ToString())));
            }
        }

        public List<Tuple<int, string>> GetIdentDial()
        {
            // Built lazily for the stored location; later location changes rebuild it through
            // ResetIdentDial.
            if (_identDial == null)
            {
                SetIdentDial(IDContactLocation);
            }
            return _identDial;
        }

        /// <summary>
        /// When true, OnAmountChanged accepts every change at once, so the setters only store
        /// values with no validation or update call.
        /// </summary>
        [NonSerialized]
        internal bool _suppressOnAmountChanged;

        /// <summary>
        /// The location and ident are passed in so the setters can test values before they are
        /// stored.
        /// </summary>
        private bool AmountValid(decimal amount, int idContactLocation, int idStoreIdent)
        {
            if (AmountLeft >= 0) // input store
                return amount >= 0 && amount <= AmountLeft;
            else
            {
                // In output mode the floor starts at the negative AmountLeft.
                decimal minValue = AmountLeft;
                // The floor is tightened only for a line with nothing stored yet and a chosen
                // location; with an ident type set, an ident must also be chosen. Then the higher
                // of AmountLeft and minus the free amount at that location and ident wins.
                if (AmountStore == 0 && idContactLocation != int.MinValue)
                {
                    if (IDIdentType == int.MinValue || idStoreIdent != int.MinValue)
                    {
                        StoreLocationDescrQueue existingStore = this.ItemLocations.FirstOrDefault(p => p.IDContactLocation == idContactLocation && p.IDStoreIdent == idStoreIdent);
                        if (existingStore != null && -existingStore.AmountFree > minValue)
                        {
                            minValue = -existingStore.AmountFree;
                        }
                    }
                }
                // With AmountLeft -10 and a floor of -4, amounts from -4 to 0 pass and -6 fails.
                return minValue <= amount && amount <= 0;
            }
        }

        /// <summary>
        /// Returns false only when AmountValid rejects the amount; every other path returns true,
        /// including cases where no update is sent.
        /// </summary>
        private bool OnAmountChanged(decimal newAmount, decimal amountDiff, int idContactLocation, int idStoreIdent, string storeIdent)
        {
            // Lets internal callers change values without triggering validation or updates.
            if (this._suppressOnAmountChanged) return true;

            // Without a location there is nothing to update, so the change is accepted as is.
            if (idContactLocation != int.MinValue)
            {
                // Without an ident type, the update passes the ident values currently stored on
                // the object, not the parameters.
                if (this.IDIdentType == int.MinValue)
                {
                    if (this.AmountValid(newAmount, idContactLocation, idStoreIdent))
                    {
                        FlowStoreLocationUpdate.Execute(this.IDFlowStore, idContactLocation, decimal.MinValue, amountDiff, this.IDFlow, this.IDUnit, this.IDItem, this.IDStore, this.IDStoreDescriptor, this.IDStoreIdent, this.StoreIdent, this.IDIdentType);
                        
                        // The parent is notified only after the update has been executed; a line
                        // outside a FlowStoreLocationCollection skips this.
                        FlowStoreLocationCollection parent = this.Parent as FlowStoreLocationCollection;
                        if (parent != null) parent.OnAmountChanged();
                    }
                    else return false;
                }
                else if (idStoreIdent != int.MinValue || !string.IsNullOrEmpty(storeIdent))
                {
                    // With an ident type, the update waits until an ident id or ident text is
                    // given. Until then the change is accepted and nothing is sent.
                    if (this.AmountValid(newAmount, idContactLocation, idStoreIdent))
                    {
                        // This branch passes the incoming ident values, so a change of ident is
                        // applied with the new ident.
                        FlowStoreLocationUpdate.Execute(this.IDFlowStore, idContactLocation, decimal.MinValue, amountDiff, this.IDFlow, this.IDUnit, this.IDItem, this.IDStore, this.IDStoreDescriptor, idStoreIdent, storeIdent, this.IDIdentType);

                        FlowStoreLocationCollection parent = this.Parent as FlowStoreLocationCollection;
                        if (parent != null) parent.OnAmountChanged();
                    }
                    else return false;
                }
            }

            return true;
        }

        private FlowStoreLocation(DataMap map)
        {
            Fetch(map);
        }

        private FlowStoreLocation() { }

        /// <summary>
        /// Used for deserialization; the non-serialized caches and the suppress flag come back at
        /// their defaults.
        /// </summary>
        private FlowStoreLocation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            
            // Rows whose IDState is 1 are loaded read-only.
            this.IsReadOnly = (int)map["IDState"] == 1;

            // Editable output lines without a location get ItemLocations loaded here rather than
            // on first read.
            if (this.AmountLeft < 0 && !this.IsReadOnly && this.IDContactLocation == int.MinValue)
            {
                this.LoadProperty(ItemLocationsProperty, StoreLocationDescrQueueCollection.Get(this.IDStore, this.IDUnit, this.IDItem, int.MinValue));
            }

            // Marks the freshly loaded values as the stored state, so only later edits make the
            // line dirty.
            this.MarkOld();
        }

        public void Update()
        {
            // Only this line's own changes trigger a save; a clean line makes no database call.
            if (this.IsSelfDirty)
            {
                IPersister persister = ServiceProvider.GetService<IPersister>();
                DataMap pars = new DataMap(2);
                pars.Add("IDFlow", this.IDFlow);
                pars.Add("IDUser", ApplicationContext.User.Identity.IDUser);
                // pFlow_U runs for the flow and the current user before the line procedure.
                persister.Execute("pFlow_U", pars, -1, true);

                pars = new DataMap(8);
                pars.Add("IDFlowStore", this.IDFlowStore);
                pars.Add("IDContactLocation", this.IDContactLocation);
                // Sends the change, not the total. For example, AmountStore 5 and Amount 8 send 3.
                pars.Add("AmountDiff", this.Amount - this.AmountStore);
                pars.Add("IDFlow", this.IDFlow);
                pars.Add("IDUnit", this.IDUnit);
                pars.Add("IDItem", this.IDItem);
                pars.Add("IDStore", this.IDStore);
                // Unset optional ids and an empty ident text are left out of the parameters
                // entirely.
                if (this.IDStoreDescriptor != int.MinValue) pars.Add("IDStoreDescriptor", this.IDStoreDescriptor);
                if (this.IDStoreIdent != int.MinValue) pars.Add("IDStoreIdent", this.IDStoreIdent);
                if (!String.IsNullOrEmpty(StoreIdent)) pars.Add("StoreIdent", this.StoreIdent);
                if (this.IDIdentType != int.MinValue) pars.Add("IDIdentType", this.IDIdentType);

                persister.Execute("pFlowStoreLocation_IUD", pars, -1, true);
                // After saving, the object counts as unchanged until the next edit.
                this.MarkOld();
            }
        }

        internal void DeleteSelf()
        {
            // A line without a location cannot be removed this way and throws
            // InvalidOperationException.
            if(this.IDContactLocation == int.MinValue) throw new InvalidOperationException();
            // Reverses the stored amount by sending the amount 0 with a difference of minus
            // AmountStore; AmountStore 7 gives -7. The validation result is ignored.
            this.OnAmountChanged(0, 0 - this.AmountStore, IDContactLocation, this.IDStoreIdent, this.StoreIdent);
            // Marks the line new once its stored amount has been reversed.
            this.MarkNew();
        }
    }
}
