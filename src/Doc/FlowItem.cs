/*
 * Defines a generic base for document line items that carry an item, a quantity (Amount), a unit
 * and a PHE fee, built on FlowBiz<T>. Values live in registered field-manager properties. The
 * Amount and IDUnit setters notify IDocBizService when the value changes, and the OnChanged
 * overrides raise change events for the Summable* totals, which count set items as 0. New items
 * come from Create, which loads keys from Criteria and fetches item data through pFlowItem_Create.
 * Fetch then gives unsaved rows negative temporary IDs, rules check quantity and unit prices, and
 * Update writes the item columns with pFlowItem_IU after the base update.
 */
using System;
using System.Runtime.Serialization;
using System.Transactions;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Services;
using AvalancheX.Validation;
using VELVITO.Library.Common;
using VELVITO.Library.Core;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc {
    /// <summary>
    /// The self-referencing parameter T lets the static rule methods cast their target back to the
    /// concrete item type and call its virtual instance checks. The class is Serializable, but the
    /// two NonSerialized flags are not carried across serialization and come back false.
    /// </summary>
    [Serializable()]
    public abstract class FlowItem<T> : FlowBiz<T>, IFlowItem where T : FlowItem<T> {

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        protected FlowItem(DataMap map) : base(map) { }

        /// <summary>
        /// constructor
        /// </summary>
        protected FlowItem() { }

        /// <summary>
        /// constructor
        /// </summary>
        protected FlowItem(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region IDNew

        /// <summary>
        /// Insert and Update metadata are false, so the persister mappings never write this value,
        /// and it has no setter in this class.
        /// </summary>
        protected static IPropertyInfo<int> IDNewProperty = RegisterProperty<int>(
            p => ((FlowItem<T>)p).IDNew,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        internal int IDNew {
            get { return ReadProperty<int>(IDNewProperty); }
        }

        #endregion

        #region IDParentNew

        /// <summary>
        /// Registered like IDNew: read-only here and left out of insert and update mappings.
        /// </summary>
        protected static IPropertyInfo<int> IDParentNewProperty = RegisterProperty<int>(
            p => ((FlowItem<T>)p).IDParentNew,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        internal int IDParentNew {
            get { return ReadProperty<int>(IDParentNewProperty); }
        }

        #endregion

        #region IDIcon

        /// <summary>
        /// The internal setter writes with SetProperty, the same path the public Amount and IDUnit
        /// setters use. Internal values such as ItemName and RetailPriceUnit are written with
        /// LoadProperty instead.
        /// </summary>
        private static IPropertyInfo<string> IDIconProperty = RegisterProperty<string>(
            p => p.IDIcon,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public string IDIcon {
            get { return ReadProperty(IDIconProperty); }
            internal set { SetProperty(IDIconProperty, value); }
        }

        #endregion

        #region IDItem

        /// <summary>
        /// Uses default metadata, so it takes part in insert and update mappings. There is no
        /// public setter; Create loads it from Criteria.IDItem.
        /// </summary>
        protected static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(
            p => p.IDItem,
            BRATEREX.Library.Properties.Resources.FlowItem_IDItem
        );

        public int IDItem {
            get { return ReadProperty<int>(IDItemProperty); }
        }

        #endregion

        #region Amount

        /// <summary>
        /// When true, CanWriteProperty lets Amount be written on items it would otherwise block.
        /// </summary>
        [NonSerialized]
        private bool _suppressAmountCanWrite;

        /// <summary>
        /// True only while DeleteFlow zeroes Amount and runs the base delete. Because the Amount
        /// setter calls FlowAmountChanged synchronously, IsFlowDeleteInProgress reads true during
        /// that notification.
        /// </summary>
        [NonSerialized]
        private bool _isFlowDeleteInProgress;

        protected static IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(
            p => p.Amount,
            BRATEREX.Library.Properties.Resources.FlowItem_Amount
        );

        /// <summary>
        /// decimal.MinValue is treated as "no value" and stored as 0. FlowAmountChanged is called
        /// only when the requested value differs from the one held before, so setting 3 on an item
        /// already at 3 sends no notification.
        /// </summary>
        public override decimal Amount {
            get { return ReadProperty<decimal>(AmountProperty); }
            set {
                if (value == decimal.MinValue)
                    value = 0;

                decimal oldValue = ReadProperty<decimal>(AmountProperty);
                SetProperty<decimal>(AmountProperty, value);

                if (oldValue != value)
                    ServiceProvider.GetService<IDocBizService>().FlowAmountChanged(this);
            }
        }

        /// <summary>
        /// Returns 0 for set items, and for items where IsSadaChildItem is true (never, in this
        /// class), so a sum of this column over all lines leaves set items out. Unlike the price
        /// Summable* getters, it tests IsSadaChildItem rather than IsSadaItem.
        /// </summary>
        [ItemProperty(false)]
        public decimal SummableAmount {
            get {
                if (IsSetItem || IsSadaChildItem)
                    return 0;
                else
                    return Amount;
            }
        }

        /// <summary>
        /// Upper limit for the MaxValue rule on Amount. For example, an Amount of 1,500,000 fails
        /// it.
        /// </summary>
        protected static readonly decimal amountMaxValue = 1000000;

        /// <summary>
        /// Upper limit for the MaxValue rules on both unit-price properties.
        /// </summary>
        protected static readonly decimal priceMaxValue = 100000000;

        /// <summary>
        /// The base value is 0; derived item types may override it.
        /// </summary>
        protected virtual decimal MinAmount {
            get { return 0; }
        }

        /// <summary>
        /// Setting this true lifts the Amount restriction in CanWriteProperty until it is set back
        /// to false. The value is not serialized.
        /// </summary>
        public virtual bool SuppressAmountCanWrite {
            get { return _suppressAmountCanWrite; }
            set {
                if (!_suppressAmountCanWrite.Equals(value)) {
                    _suppressAmountCanWrite = value;
                }
            }
        }

        /// <summary>
        /// DeleteFlow sets and clears the backing field directly through its StateBlock rather than
        /// through this setter.
        /// </summary>
        public virtual bool IsFlowDeleteInProgress {
            get { return _isFlowDeleteInProgress; }
            set {
                _isFlowDeleteInProgress = value;
            }
        }

        /// <summary>
        /// Amount is write-protected unless the suppression flag is on or the item is main flow,
        /// gift or accessory. IsGiftItem and IsAccessoryItem are non-virtual and always false here,
        /// so in practice Amount is writable only for main-flow items or while suppression is on.
        /// Every other property, and Amount when it is allowed, goes on to the base check, which
        /// can still refuse.
        /// </summary>
        public override bool CanWriteProperty(string propertyName) {
            if (propertyName == AmountProperty.Name && !_suppressAmountCanWrite && !IsMainFlow && !IsGiftItem && !IsAccessoryItem) {
                return false;
            }
            return base.CanWriteProperty(propertyName);
        }

        #endregion

        #region UnitName, IDUnit

        protected static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(
            p => p.IDUnit,
            BRATEREX.Library.Properties.Resources.FlowItem_IDUnit
        );

        /// <summary>
        /// Unlike Amount, the change test rereads the stored value after SetProperty.
        /// FlowIDUnitChanged therefore fires only if the field manager now holds a different unit.
        /// </summary>
        public int IDUnit {
            get { return ReadProperty<int>(IDUnitProperty); }
            set {
                int oldValue = ReadProperty<int>(IDUnitProperty);
                SetProperty<int>(IDUnitProperty, value);
                
                if (!oldValue.Equals(ReadProperty<int>(IDUnitProperty)))
                    ServiceProvider.GetService<IDocBizService>().FlowIDUnitChanged(this);
            }
        }

        /// <summary>
        /// Pack size, loaded by the Create fetch mapping and checked by ValidateAmountIndivisible.
        /// It is read-only and not written back.
        /// </summary>
        protected static IPropertyInfo<decimal> IndivisibleAmountProperty = RegisterProperty<decimal>(
            p => p.IndivisibleAmount,
            BRATEREX.Library.Properties.Resources.FlowItem_IndivisibleAmount,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public decimal IndivisibleAmount {
            get { return ReadProperty<decimal>(IndivisibleAmountProperty); }
        }

        /// <summary>
        /// Registered with the same display resource as IDUnit. The UnitName getter below does not
        /// read this field; it looks the name up each time.
        /// </summary>
        protected static IPropertyInfo<string> UnitNameProperty = RegisterProperty<string>(
            p => p.UnitName,
            BRATEREX.Library.Properties.Resources.FlowItem_IDUnit,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        /// <summary>
        /// Looks up the "UnitX" dial entry whose ID equals IDUnit and returns its display text.
        /// When no entry matches, for example with an unset unit, it returns an empty string rather
        /// than null.
        /// </summary>
        public string UnitName {
            get {
                string unitName = string.Empty;
                AvalancheX.Tools.IDialEntry entry = GetContainerDial("UnitX").GetEntry("ID", IDUnit);
                if (entry != null) {
                    unitName = entry.DisplayText;
                }
                return unitName;
            }
        }

        #endregion

        #region ItemCode, ItemName, ItemIDObjectType

        /// <summary>
        /// Read-only; filled only by the fetch mapping in Create.
        /// </summary>
        protected static IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(
            p => p.ItemCode,
            BRATEREX.Library.Properties.Resources.FlowItem_ItemCode,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public string ItemCode {
            get { return ReadProperty<string>(ItemCodeProperty); }
        }

        protected static IPropertyInfo<string> ItemNameProperty = RegisterProperty<string>(
            p => p.ItemName,
            BRATEREX.Library.Properties.Resources.FlowItem_ItemName,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        /// <summary>
        /// The internal setter writes with LoadProperty, unlike IDIcon, which uses SetProperty.
        /// </summary>
        public string ItemName {
            get { return ReadProperty<string>(ItemNameProperty); }
            internal set { 
                LoadProperty<string>(ItemNameProperty, value); 
            }
        }

        protected static IPropertyInfo<int> ItemIDObjectTypeProperty = RegisterProperty<int>(
            p => p.ItemIDObjectType,
            BRATEREX.Library.Properties.Resources.FlowItem_ItemIDObjectTypeProperty,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public int ItemIDObjectType {
            get { return ReadProperty<int>(ItemIDObjectTypeProperty); }
        }

        /// <summary>
        /// Loaded from item data by the fetch mapping in Create; there is no setter.
        /// </summary>
        protected static IPropertyInfo<bool> HasAccessoryProperty = RegisterProperty<bool>(
            p => p.HasAccessory,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public bool HasAccessory {
            get { return ReadProperty<bool>(HasAccessoryProperty); }
        }
        
        /// <summary>
        /// Read-only in this class and excluded from insert and update mappings.
        /// </summary>
        protected static IPropertyInfo<int> IDFlowAmountLinkTypeProperty = RegisterProperty<int>(
            p => p.IDFlowAmountLinkType,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public int IDFlowAmountLinkType {
            get { return ReadProperty<int>(IDFlowAmountLinkTypeProperty); }
        }

        /// <summary>
        /// Compared with the Main link position in IsDocDiscountPriceShare and CanEditDiscounts.
        /// Those comparisons only matter when IsSadaChildItem is true.
        /// </summary>
        protected static IPropertyInfo<int> LinkPositionProperty = RegisterProperty<int>(
            p => p.LinkPosition,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public int LinkPosition {
            get { return ReadProperty<int>(LinkPositionProperty); }
        }

        protected static IPropertyInfo<bool> AssortmentCentralProperty = RegisterProperty<bool>(
            p => p.AssortmentCentral,
            BRATEREX.Library.Properties.Resources.FlowItem_AssortmentCentral,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public bool AssortmentCentral {
            get { return ReadProperty<bool>(AssortmentCentralProperty); }
        }

        protected static IPropertyInfo<bool> AssortmentListingProperty = RegisterProperty<bool>(
            p => p.AssortmentListing,
            BRATEREX.Library.Properties.Resources.FlowItem_AssortmentListing,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        public bool AssortmentListing {
            get { return ReadProperty<bool>(AssortmentListingProperty); }
        }

        /// <summary>
        /// Excluded from fetch, insert and update mappings. The getter derives its value instead of
        /// reading this field.
        /// </summary>
        protected static IPropertyInfo<string> AssortmentCentralOrListingIconProperty = RegisterProperty<string>(
            p => p.AssortmentCentralOrListingIcon,
            BRATEREX.Library.Properties.Resources.FlowItem_AssortmentCentralOrListing,
            (new PropertyMetadata.Fetch(false)),
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        /// <summary>
        /// Central takes precedence when both flags are set. When neither is set, the result is an
        /// empty string.
        /// </summary>
        public string AssortmentCentralOrListingIcon {
            get {
                if (AssortmentCentral) {
                    return "ID:9700";
                }
                else if (AssortmentListing) {
                    return "ID:9702";
                }
                else {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region PHE (IDTaxPHE, TaxPHEValue, TaxPHEName

        /// <summary>
        /// Fetched in Create. SetPHEPriceUnit copies it into PHEPriceUnitIDTaxInternal.
        /// </summary>
        protected static IPropertyInfo<int> IDTaxPHEProperty = RegisterProperty<int>(
            p => p.IDTaxPHE,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        /// <summary>
        /// IDTaxPHE
        /// </summary>
        internal int IDTaxPHE {
            get { return ReadProperty(IDTaxPHEProperty); }
            set { SetProperty(IDTaxPHEProperty, value); }
        }

        protected static IPropertyInfo<decimal> TaxPHEValueProperty = RegisterProperty<decimal>(
           p => p.TaxPHEValue,
           BRATEREX.Library.Properties.Resources.FlowBiz_PHEPriceUnitExclVAT,
           (new PropertyMetadata.Insert(false)),
           (new PropertyMetadata.Update(false))
       );

        /// <summary>
        /// PHE vrijednost
        /// </summary>
        /// <remarks>Promjena PHE vrijednosti mijenja poreznu stavku i iznos PHE u cijeni</remarks>
        public decimal TaxPHEValue {
            get { return ReadProperty(TaxPHEValueProperty); }
            set {
                // The value is stored first because SetPHEPriceUnit reads TaxPHEValue back when it
                // fills the PHE unit price.
                SetProperty(TaxPHEValueProperty, value);
                SetPHEPriceUnit();
            }
        }

        /// <summary>
        /// Has no setter; only the fetch mapping in Create loads it.
        /// </summary>
        protected static IPropertyInfo<string> TaxPHENameProperty = RegisterProperty<string>(
            p => p.TaxPHEName,
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false)),
            (new PropertyMetadata.TrackStatus(false, false, false))
        );

        /// <summary>
        /// Naziv PHE
        /// </summary>
        public string TaxPHEName {
            get { return ReadProperty(TaxPHENameProperty); }
        }

        /// <summary>
        /// Does nothing when TaxPHEValue is decimal.MinValue or when PHEHandle is false. Otherwise
        /// it copies the fee value, its tax ID and its name into the inherited PHE unit-price
        /// fields.
        /// </summary>
        internal void SetPHEPriceUnit() {
            if(TaxPHEValue != decimal.MinValue) {
                if (PHEHandle) {
                    PHEPriceUnitExclVATInternal = TaxPHEValue;
                    PHEPriceUnitIDTaxInternal = IDTaxPHE;
                    PHEPriceUnitTaxName = TaxPHEName;
                }
            }
        }

        /// <summary>
        /// Removes the price entry keyed "FeePriceUnitPHE" from the price collection. TaxPHEValue,
        /// IDTaxPHE and TaxPHEName are left unchanged.
        /// </summary>
        internal void RemovePHEPriceUnit() {
            FlowPriceCollection.RemoveFlowPrice("FeePriceUnitPHE");
        }

        #endregion

        #region CanEditDiscounts

        /// <summary>
        /// IsSadaItem and IsSadaChildItem are always false, so this reduces to !IsSetItem: set
        /// items do not share in the document discount.
        /// </summary>
        public override bool IsDocDiscountPriceShare {
            get {
                return !IsSetItem && !IsSadaItem && (!IsSadaChildItem || LinkPosition == (int)DefDocEnums.DefAmountLinkPositionEnum.Main);
            }
        }

        /// <summary>
        /// Because IsSadaChildItem is always false, the second clause always holds, and the result
        /// equals base.CanEditDiscounts.
        /// </summary>
        public override bool CanEditDiscounts {
            get {
                return ((base.CanEditDiscounts) && (!IsSadaChildItem || LinkPosition == (int)DefDocEnums.DefAmountLinkPositionEnum.Main));
            }
        }

        #endregion

        #region IsIncludedInDocPrice

        /// <summary>
        /// With IsSadaItem always false, only set items are left out of the document price.
        /// </summary>
        public override bool IsIncludedInDocPrice {
            get {
                return !IsSetItem && !IsSadaItem;
            }
        }

        #endregion

        #region MainFlow

        public bool IsSetItem {
            // ValidatePriceUnitNotEqualsZero repeats this same comparison against the Set enum
            // value directly.
            get { return ItemIDObjectType == (int)DefDocEnums.DefItemObjectTypeEnum.Set; }
        }

        /// <summary>
        /// This flag, and IsGiftItem, IsAccessoryItem, IsSetChildItem and IsSadaChildItem below,
        /// always return false and are not virtual. Every test of them in this class therefore sees
        /// false.
        /// </summary>
        public bool IsSadaItem {
            get { return false; }
        }

        public bool IsServiceItem {
            // In this class it is read only by CanVATChange.
            get { return ItemIDObjectType == (int)DefDocEnums.DefItemObjectTypeEnum.ServiceUse; }
        }

        public bool IsGiftItem {
            get { return false; }
        }

        public bool IsAccessoryItem {
            get { return false; }
        }

        public bool IsSetChildItem {
            get { return false; }
        }

        public bool IsSadaChildItem {
            get {
                return false;
            }
        }
        #endregion

        #region Retail Price Unit

        /// <summary>
        /// RetailPriceUnit and RetailPriceUnitLoaded are both excluded from fetch, insert and
        /// update mappings. They change only through their internal LoadProperty setters and are
        /// not written by Update.
        /// </summary>
        protected static IPropertyInfo<decimal> RetailPriceUnitProperty = RegisterProperty<decimal>(
            p => p.RetailPriceUnit,
            (new PropertyMetadata.Fetch(false)),
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        internal decimal RetailPriceUnit {
            get { return ReadProperty<decimal>(RetailPriceUnitProperty); }
            set { LoadProperty<decimal>(RetailPriceUnitProperty, value); }
        }

        protected static IPropertyInfo<bool> RetailPriceUnitLoadedProperty = RegisterProperty<bool>(
            p => p.RetailPriceUnitLoaded,
            (new PropertyMetadata.Fetch(false)),
            (new PropertyMetadata.Insert(false)),
            (new PropertyMetadata.Update(false))
        );

        internal bool RetailPriceUnitLoaded {
            get { return ReadProperty<bool>(RetailPriceUnitLoadedProperty); }
            set { LoadProperty<bool>(RetailPriceUnitLoadedProperty, value); }
        }

        #endregion

        #region Classified Properties

        /// <summary>
        /// Each price Summable* getter returns 0 for set items, since IsSadaItem is always false,
        /// and otherwise passes the base total through. Example: a set line with PriceTotalExclVAT
        /// 120 contributes 0 to a column sum.
        /// </summary>
        [ItemProperty(false)]
        public decimal SummablePriceTotalExclVAT {
            get {
                if (IsSetItem || IsSadaItem)
                    return 0;
                else
                    return PriceTotalExclVAT;
            }
        }

        [ItemProperty(false)]
        public decimal SummablePriceTotalInclVAT {
            get {
                if (IsSetItem || IsSadaItem)
                    return 0;
                else
                    return PriceTotalInclVAT;
            }
        }

        [ItemProperty(false)]
        public decimal SummableDiscountPriceTotalInclVAT {
            get {
                if (IsSetItem || IsSadaItem)
                    return 0;
                else
                    return DiscountPriceTotalInclVAT;
            }
        }

        [ItemProperty(false)]
        public decimal SummableDiscountPriceTotalExclVAT {
            get {
                if (IsSetItem || IsSadaItem)
                    return 0;
                else
                    return DiscountPriceTotalExclVAT;
            }
        }

        [ItemProperty(false)]
        public decimal SummableDiscountListPriceInclVATTotal {
            get {
                if (IsSetItem || IsSadaItem)
                    return 0;
                else
                    return DiscountListPriceInclVATTotal;
            }
        }

        [ItemProperty(false)]
        public decimal SummableDiscountListPriceTotal {
            get {
                if (IsSetItem || IsSadaItem)
                    return 0;
                else
                    return DiscountListPriceTotal;

            }
        }

        #endregion

        #region OnChanged Methods

        /// <summary>
        /// The Summable* getters have no backing fields, so after the base handling their change
        /// events are raised here by name for the quantity-dependent totals.
        /// </summary>
        public override void OnAmountChanged(bool isAmountRestStoreEnabled) {
            base.OnAmountChanged(isAmountRestStoreEnabled);

            OnPropertyChanged("SummableAmount");
            OnPropertyChanged("SummablePriceTotalExclVAT");
            OnPropertyChanged("SummablePriceTotalInclVAT");
        }

        /// <summary>
        /// Each unit or total price hook raises both the inclusive and exclusive Summable totals,
        /// whichever price changed.
        /// </summary>
        public override void OnPriceUnitInclVATChanged() {
            OnPropertyChanged("SummablePriceTotalInclVAT");
            OnPropertyChanged("SummablePriceTotalExclVAT");
        }

        public override void OnPriceTotalInclVATChanged() {
            OnPropertyChanged("SummablePriceTotalInclVAT");
            OnPropertyChanged("SummablePriceTotalExclVAT");
        }

        public override void OnPriceUnitExclVATChanged() {
            OnPropertyChanged("SummablePriceTotalExclVAT");
            OnPropertyChanged("SummablePriceTotalInclVAT");
        }

        public override void OnPriceTotalExclVATChanged() {
            OnPropertyChanged("SummablePriceTotalExclVAT");
            OnPropertyChanged("SummablePriceTotalInclVAT");
        }

        /// <summary>
        /// After the base handling, five derived names are raised: the two discounted totals, the
        /// two line totals and the list-price discount total.
        /// </summary>
        public override void OnDiscountChanged() {
            base.OnDiscountChanged();
            
            OnPropertyChanged("SummableDiscountPriceTotalInclVAT");
            OnPropertyChanged("SummableDiscountPriceTotalExclVAT");
            OnPropertyChanged("SummablePriceTotalExclVAT");
            OnPropertyChanged("SummablePriceTotalInclVAT");
            OnPropertyChanged("SummableDiscountListPriceTotal");
        }
        #endregion

        #region VAT Changes

        /// <summary>
        /// With the Sada flags always false, this is the base check, but not for set or service
        /// items.
        /// </summary>
        public override bool CanVATChange {
            get {
                return(base.CanVATChange && 
                    !IsSetItem && 
                    !IsSadaItem &&
                    !IsSadaChildItem &&
                    !IsServiceItem);
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Throws before changing anything when IsFlowDeletable is false. Inside the block, Amount
        /// is zeroed first, so the Amount setter and FlowAmountChanged run while the delete flag is
        /// true. The base delete runs after that, and the StateBlock's second action clears the
        /// flag when the using scope ends.
        /// </summary>
        public override void DeleteFlow() {
            if (!IsFlowDeletable) 
                throw new InvalidOperationException("Cannot delete flow.");
            
            using (new StateBlock(new Action(() => { _isFlowDeleteInProgress = true; }), new Action( () => { _isFlowDeleteInProgress = false; }))) {
                Amount = 0;
                base.DeleteFlow();
            }
        }
        #endregion

        #region Storno

        /// <summary>
        /// Throws when IsFlowStornable is false. The parent is taken only if it is an IDocBiz; a
        /// parent that is not an IEditableBusinessObject becomes null and is skipped.
        /// </summary>
        public override void StornoFlow() {
            if (!IsFlowStornable)
                throw new InvalidOperationException("Cannot storno flow.");

            var parent = (TryGetParent<IDocBiz>(out var obj)) ? obj as IEditableBusinessObject : null;
            
            // SuppressReadOnly is switched on for the item and, if present, its parent before
            // Amount is zeroed and the base storno runs. Both are switched off again when the
            // using scope ends.
            using (new StateBlock(new Action(() => { SuppressReadOnly = true; if (parent != null) { parent.SuppressReadOnly = true; } }), new Action(() => { SuppressReadOnly = false; if (parent != null) { parent.SuppressReadOnly = false; } }))) {
                Amount = 0;
                base.StornoFlow();
            }
        }
        #endregion

        #region AmountLink

        public void ResetFlowAmountLinkFlags() {
        }
        #endregion

        #region Validation Rules

        /// <summary>
        /// The Amount rules are registered with priorities 0, 1 and 2: required, non-negative, then
        /// pack divisibility. The MaxValue rules are added without a priority argument.
        /// </summary>
        protected override void AddBusinessRules() {
            base.AddBusinessRules();

            ValidationRules.AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(AmountProperty), 0);
            ValidationRules.AddRule(ValidateAmountValue, new RuleArgs(AmountProperty), 1);
            ValidationRules.AddRule(ValidateAmountIndivisible, new RuleArgs(AmountProperty), 2);

            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDUnitProperty));
            // Registers Amount as dependent on IDUnit, tying the quantity rules to unit changes.
            ValidationRules.AddDependentProperty(IDUnitProperty, AmountProperty);

            ValidationRules.AddRule(ValidatePriceUnitNotEqualsZero, new RuleArgs(PriceUnitInclVATProperty), 1);
            ValidationRules.AddRule(ValidatePriceUnitNotEqualsZero, new RuleArgs(PriceUnitExclVATProperty), 1);

            ValidationRules.AddRule(CommonRules.MaxValue<decimal>, new CommonRules.MaxValueRuleArgs<decimal>(AmountProperty, amountMaxValue));

            ValidationRules.AddRule(CommonRules.MaxValue<decimal>, new CommonRules.MaxValueRuleArgs<decimal>(PriceUnitInclVATProperty, priceMaxValue));
            ValidationRules.AddRule(CommonRules.MaxValue<decimal>, new CommonRules.MaxValueRuleArgs<decimal>(PriceUnitExclVATProperty, priceMaxValue));
            
        }

        /// <summary>
        /// Set items always pass. For other items, the rule checks whichever unit-price property it
        /// is attached to; for example, PriceUnitExclVAT 0 on a service item fails. Any other
        /// property name passes.
        /// </summary>
        protected virtual RuleResult ValidatePriceUnitNotEqualsZero(RuleArgs e) {
            bool retVal = true;

            if (ItemIDObjectType != (int)DefDocEnums.DefItemObjectTypeEnum.Set) {
                if (e.PropertyName == PriceUnitInclVATProperty.Name) {
                    retVal = PriceUnitInclVAT != 0;
                }
                else if (e.PropertyName == PriceUnitExclVATProperty.Name) {
                    retVal = PriceUnitExclVAT != 0;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Casts the target to T directly, so a target of another type throws. A false result is
        /// replaced with a failure carrying the resource message.
        /// </summary>
        protected static RuleResult ValidatePriceUnitNotEqualsZero(object target, RuleArgs e) {
            RuleResult retVal = ((T)target).ValidatePriceUnitNotEqualsZero(e);
            if (retVal.Result == false)
                return RuleResult.Failure(Resources.FlowItem_PriceUnitNotZero);
            else
                return retVal;
        }

        /// <summary>
        /// Uses "as T", so a target that is not a T passes instead of throwing, unlike the price
        /// wrapper above.
        /// </summary>
        protected static RuleResult ValidateAmountValue(object target, RuleArgs e) {
            bool retVal = true;
            T flowItem = target as T;
            if (flowItem != null) {
                return flowItem.ValidateAmountValue(e);
            }
            return retVal;
        }

        protected virtual RuleResult ValidateAmountValue(RuleArgs e) {
            // Because the setter maps decimal.MinValue to 0, only a truly negative quantity such
            // as -1 reaches the failure branch.
            bool retVal = (Amount >= 0);

            if (retVal == false)
                return RuleResult.Failure(Resources.FlowItem_AmountMustBeGreaterThenOrEqualZeroError);
            else
                return retVal; 
        }

        /// <summary>
        /// Reads the raw field values with ReadProperty and hands them to the public overload,
        /// which can also be called without an item instance.
        /// </summary>
        protected static RuleResult ValidateAmountIndivisible(object target, RuleArgs e) {
            var flowItem = (T)target;
            decimal amount = flowItem.ReadProperty<decimal>(AmountProperty);
            decimal indivisibleAmount = flowItem.ReadProperty<decimal>(IndivisibleAmountProperty);
            return ValidateAmountIndivisible(amount, indivisibleAmount);
        }

        /// <summary>
        /// The check is skipped when either value is decimal.MinValue. For example, amount 5 with
        /// pack 2 fails (5 % 2 = 1), while amount 6 passes. A pack size of 0 also skips
        /// the check.
        /// </summary>
        public static RuleResult ValidateAmountIndivisible(decimal amount, decimal indivisibleAmount) {
            if (indivisibleAmount != decimal.MinValue && indivisibleAmount != 0 && amount != decimal.MinValue && amount % indivisibleAmount != 0) {
                // The pack size is formatted with N2, so a pack of 2 appears as 2.00, with
                // culture-dependent separators.
                return RuleResult.Failure(string.Format(Resources.FlowItem_AmountIndivisibleRule, indivisibleAmount.ToString("N2")));
            }

            return true;
        }

        #endregion

        #region Parent Copy, FetchValues, Update, Create

        /// <summary>
        /// Carries the item key, tax rule, unit role, VAT date and starting quantity into Create.
        /// The base criteria receive int.MinValue and 0 for their last two arguments.
        /// </summary>
        [Serializable()]
        protected class Criteria : FlowBiz<T>.Criteria {

            #region IDItem

            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => ((Criteria)p).IDItem);

            /// <summary>
            /// Id stavke
            /// </summary>
            public int IDItem {
                get { return ReadProperty<int>(IDItemProperty); }
                private set { LoadProperty<int>(IDItemProperty, value); }
            }

            #endregion

            #region IDTaxRule

            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTaxRuleProperty = RegisterProperty<int>(p => ((Criteria)p).IDTaxRule);

            public int IDTaxRule {
                get { return ReadProperty<int>(IDTaxRuleProperty); }
                private set { LoadProperty<int>(IDTaxRuleProperty, value); }
            }

            #endregion

            #region IDUnitRole

            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDUnitRoleProperty = RegisterProperty<int>(p => ((Criteria)p).IDUnitRole);
            public int IDUnitRole {
                get { return ReadProperty<int>(IDUnitRoleProperty); }
                private set { LoadProperty<int>(IDUnitRoleProperty, value); }
            }

            #endregion

            #region VATDate

            private static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> VATDateProperty = RegisterProperty<DateTime>(p => ((Criteria)p).VATDate);
            public DateTime VATDate {
                get { return ReadProperty<DateTime>(VATDateProperty); }
                private set { LoadProperty<DateTime>(VATDateProperty, value); }
            }

            #endregion

            #region Amount

            private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => ((Criteria)p).Amount);
            public decimal Amount {
                get { return ReadProperty<decimal>(AmountProperty); }
                private set { LoadProperty<decimal>(AmountProperty, value); }
            }

            #endregion

            /// <summary>
            /// The private setters use LoadProperty, so these values can be set only here or by
            /// deserialization.
            /// </summary>
            public Criteria(int idFlowParent, int idObjectType, int idDoc, int rowNumber, int idItem, int idUnitRole, int idTaxRule, DateTime vatDate, decimal amount): base(idFlowParent, idObjectType, idDoc, rowNumber, int.MinValue, 0) {
                IDItem = idItem;
                IDTaxRule = idTaxRule;
                VATDate = vatDate;
                Amount = amount;
                IDUnitRole = idUnitRole;
            }

            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        protected override void Create(Flow<T>.Criteria criteria) {
            // The direct cast throws if Create receives criteria of another type.
            var crit = (Criteria)criteria;
            base.Create(criteria);
            // IDItem and Amount are loaded without rule checks or change notifications, before the
            // fetch fills the rest.
            LoadProperty<int>(IDItemProperty, crit.IDItem);
            LoadProperty<decimal>(AmountProperty, crit.Amount);

            // Parameters for pFlowItem_Create: the item, tax rule, VAT date and unit role from the
            // criteria, plus the current language.
            DataMap map = new DataMap(5) {
                { "IDItem", crit.IDItem },
                { "IDTaxRule", crit.IDTaxRule },
                { "VATDate", crit.VATDate },
                { "IDUnitRole", crit.IDUnitRole },
                { "IDLanguage", LanguageSupport.GetIDLanguage() }
            };

            // Only these properties are mapped from the procedure's result by their Fetch
            // metadata. They cover item identity, unit, pack size, VAT, PHE fee, accessory flag
            // and reverse-charge type.
            DataMapping[] mappings = DataMapper.GetMappings<PropertyMetadata.Fetch>(
                 new IPropertyInfo[] {
                    IDItemProperty, ItemIDObjectTypeProperty, ItemCodeProperty, ItemNameProperty, IDUnitProperty, IndivisibleAmountProperty, 
                    IDTaxVATProperty, TaxVATRateProperty, IDTaxPHEProperty, TaxPHEValueProperty, TaxPHENameProperty,
                    HasAccessoryProperty, IDVATReverseChargeTypeProperty
                 }
              );

            Fetch("pFlowItem_Create", mappings, map);
        }

        /// <summary>
        /// After values are loaded, a row without an ID gets the next negative temporary ID from
        /// the shared _lastNewIDFlow counter, plus the current user as creator, and is marked new.
        /// Example: with the counter at -3, the row gets -4. An empty Amount becomes 0. Only a
        /// positive ID marks the object old, so temporary IDs stay new.
        /// </summary>
        protected override void Fetch(DataMap map) {
            this.FetchValues(map);
            if (ID == int.MinValue) {
                ID = --_lastNewIDFlow;
                LoadProperty<int>(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);
                this.MarkNew();
            }
            if (Amount == decimal.MinValue) {
                LoadProperty<decimal>(AmountProperty, 0);
            }
            if (this.ID > 0) {
                this.MarkOld();
            }
        }

        internal override void Copy(IFlowData flowData) {
            base.Copy(flowData);
        }

        internal override void Update() {
            // Returns at once when neither the item nor anything it tracks is dirty.
            if (!this.IsDirty)
                return;
            
            // The base update runs first, and ID is read only afterwards, so the map carries
            // whatever ID the base update leaves.
            base.Update();

            // The item row is written only when this object itself changed. If only child data is
            // dirty, the base update runs but pFlowItem_IU is skipped.
            if (IsSelfDirty) {
                var persister = ServiceProvider.GetService<IPersister>();
                DataMap map = new DataMap(4) { 
                    { "IDFlow", ID }, { "IDItem", IDItem }, { "Amount", Amount }, { "IDUnit", IDUnit }
                }; 
                persister.Execute("pFlowItem_IU", map);
            }
        }

        #endregion
    }
}
