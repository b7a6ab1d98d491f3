using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Library;
using AvalancheX.Serialization;
using AvalancheX.Validation;
using VECTON.Library.Properties;
using VELVITO.Library.Tax;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// ItemTax item (Editable Child)
    /// </summary>
    [Serializable()]
    public sealed class ItemTax : BusinessBase<ItemTax>
    {
        #region Business Methods

        /// <summary>
        /// The Key marker identifies this field as the record's primary key.
        /// </summary>
        private static readonly IPropertyInfo<int> IDItemTaxProperty = RegisterProperty<int>(p => p.IDItemTax, new Key());
        /// <summary>
        /// System-Generated ItemTax primary key
        /// </summary>
        public int IDItemTax
        {
            get { return ReadProperty<int>(IDItemTaxProperty); }
        }

        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
        /// <summary>
        /// Item foreign key to ItemTax.
        /// </summary>
        public int IDItem
        {
            get { return ReadProperty<int>(IDItemProperty); }
            set { SetProperty<int>(IDItemProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDTaxProperty = RegisterProperty<int>(p => p.IDTax);
        /// <summary>
        /// Tax foreign key
        /// </summary>
        public int IDTax
        {
            get { return ReadProperty<int>(IDTaxProperty); }
            set { SetProperty<int>(IDTaxProperty, value); }
        }

        /// <summary>
        /// Insert(false) and Update(false) keep this value out of the write procedure; it is only
        /// loaded.
        /// </summary>
        private static readonly IPropertyInfo<int> IDTaxTypeProperty = RegisterProperty<int>(p => p.IDTaxType, new Insert(false), new Update(false));
        /// <summary>
        /// TaxType foreign key. Cannot be updated by calling the ItemTax_Update method after initial insert.
        /// </summary>
        public int IDTaxType
        {
            get { return ReadProperty<int>(IDTaxTypeProperty); }
            set { SetProperty<int>(IDTaxTypeProperty, value); }
        }

        /// <summary>
        /// Loaded only. The Selected setter and the reverse-charge country rule both compare
        /// against it.
        /// </summary>
        private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry, Resources.TaxRule_Country, new Insert(false), new Update(false));
        /// <summary>
        /// Country ID
        /// </summary>
        public int IDCountry
        {
            get { return ReadProperty<int>(IDCountryProperty); }
            set { SetProperty<int>(IDCountryProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, Resources.TaxRule_Currency, new Insert(false), new Update(false));
        /// <summary>
        /// Currency ID
        /// </summary>
        public int IDCurrency
        {
            get { return ReadProperty<int>(IDCurrencyProperty); }
            set { SetProperty<int>(IDCurrencyProperty, value); }
        }

        private static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected, Resources.ItemTax_Selected);
        /// <summary>
        /// True if the tax is selected
        /// </summary>
        public bool Selected
        {
            get { return ReadProperty<bool>(SelectedProperty); }
            // The group is cleared before the new value is written, including this tax itself.
            // Setting true leaves only this tax selected in its group; setting false clears the
            // whole group. Parent must be an ItemTaxCollection, or the cast throws.
            set { ((ItemTaxCollection)this.Parent).Unselect(this.IDTaxType, this.IDTaxBizType, this.IDCountry);  SetProperty<bool>(SelectedProperty, value); }
        }

        private static readonly IPropertyInfo<string> TaxNameProperty = RegisterProperty<string>(p => p.TaxName, Resources.ItemTax_TaxName, new Insert(false), new Update(false));
        /// <summary>
        /// Tax Name. Cannot be updated by calling the ItemTax_Update method after initial insert.
        /// </summary>
        public string TaxName
        {
            get { return ReadProperty<string>(TaxNameProperty); }
            set { SetProperty<string>(TaxNameProperty, value); }
        }

        private static readonly IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount, Resources.ItemTax_Amount);
        /// <summary>
        /// cost of the item minus any discounts or upcharges in transaction currency.
        /// </summary>
        public decimal Amount
        {
            get { return ReadProperty<decimal>(AmountProperty); }
            set { SetProperty<decimal>(AmountProperty, value); }
        }

        private static readonly IPropertyInfo<decimal> TaxRateProperty = RegisterProperty<decimal>(p => p.TaxRate, new Insert(false), new Update(false));
        /// <summary>
        /// Tax rate. Cannot be updated by calling the ItemTax_Update method after initial insert.
        /// </summary>
        public decimal TaxRate
        {
            get { return ReadProperty<decimal>(TaxRateProperty); }
            set { SetProperty<decimal>(TaxRateProperty, value); }
        }

        private static readonly IPropertyInfo<decimal> TaxValueProperty = RegisterProperty<decimal>(p => p.TaxValue, new Insert(false), new Update(false));
        /// <summary>
        /// Tax value. Cannot be updated by calling the ItemTax_Update method after initial insert.
        /// </summary>
        public decimal TaxValue
        {
            get { return ReadProperty<decimal>(TaxValueProperty); }
            set { SetProperty<decimal>(TaxValueProperty, value); }
        }

        /// <summary>
        /// Filled from the TaxCode column. PresetDefaultTax matches codes against it.
        /// </summary>
        private static readonly IPropertyInfo<string> ItemTaxCodeProperty = RegisterProperty<string>(p => p.ItemTaxCode, new Mapping("TaxCode"), new Insert(false), new Update(false));
        /// <summary>
        /// Item Tax Code. Cannot be updated by calling the ItemTax_Update method after initial insert.
        /// </summary>
        public string ItemTaxCode
        {
            get { return ReadProperty<string>(ItemTaxCodeProperty); }
            set { SetProperty<string>(ItemTaxCodeProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDTaxBizTypeProperty = RegisterProperty<int>(p => p.IDTaxBizType, Resources.TaxRule_IDTaxBizType, new Insert(false), new Update(false));
        /// <summary>
        /// Tax Business Type ID. Cannot be updated by calling the ItemTax_Update method after initial insert.
        /// </summary>
        public int IDTaxBizType
        {
            // There is no setter, so the value comes only from the fetched data.
            get { return ReadProperty<int>(IDTaxBizTypeProperty); }
        }

        /// <summary>
        /// Int32.MinValue means no reverse-charge type is chosen, and the country rule is then
        /// skipped.
        /// </summary>
        private static readonly IPropertyInfo<int> IDVATReverseChargeTypeProperty = RegisterProperty<int>(p => p.IDVATReverseChargeType, Resources.ItemTax_IDVATReverseChargeType);
        /// <summary>
        /// Tax VAT Reverse charge ID.
        /// </summary>
        public int IDVATReverseChargeType
        {
            get { return ReadProperty<int>(IDVATReverseChargeTypeProperty); }
            set { SetProperty<int>(IDVATReverseChargeTypeProperty, value); }
        }

        /// <summary>
        /// Tax type 10 gives the rate times 100, for example 0.2 giving 20. Type 20 gives the
        /// stored value. Any other type throws.
        /// </summary>
        public decimal ComputedValue
        {
            get
            {
                if (this.IDTaxType.Equals(10))
                    return this.TaxRate * 100;
                if (this.IDTaxType.Equals(20))
                    return this.TaxValue;
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Writes the field directly, bypassing the Selected setter, which would otherwise start
        /// another group sweep.
        /// </summary>
        internal void Unselect()
        {
            this.SetProperty<bool>(SelectedProperty, false);
        }

        /// <summary>
        /// Gets a value indicating whether the property identified by
        /// propertyName is writeable by the current user.
        /// </summary>
        /// <remarks>
        /// OPTIONAL METHOD
        /// </remarks>
        /// <param name="propertyName">Name of the property to check.</param>
        /// <returns>A value indicating if the property is value.</returns>
        public override bool CanWriteProperty(string propertyName)
        {
            // The reverse-charge type is writable only for percentage taxes on domestic purchases,
            // on top of the base permission.
            if (propertyName == IDVATReverseChargeTypeProperty.Name)
                return base.CanWriteProperty(propertyName) 
                    && this.IDTaxType.Equals(IDTaxTypeValues.AmountPercent)
                    && this.IDTaxBizType.Equals(TaxBizTypeValues.DomesticPurchase);
            return base.CanWriteProperty(propertyName);
        }

        protected override void AddBusinessRules()
        {
            // The amount must be at least 1, so zero or a fraction below one fails validation.
            ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>(AmountProperty, decimal.One));

            // The rule runs when the reverse-charge type changes and checks it against this tax's
            // country.
            ValidationRules.AddRule(VATReverseChargeCountryValidation, new RuleArgs(IDVATReverseChargeTypeProperty));
        }

        static RuleResult VATReverseChargeCountryValidation(object target, RuleArgs e)
        {
            ItemTax theTarget = (ItemTax)target;
            RuleResult ret = true;
            // A null target or an unset reverse-charge type passes the rule.
            if (theTarget != null)
                if (theTarget.IDVATReverseChargeType != Int32.MinValue)
                {
                    // Looks up the dial entry with this ID and requires its country to equal the
                    // tax's country.
                    ret = (ToolSupport.GetDial("VATReverseChargeType") as VATReverseChargeTypeDial).GetEntry("ID",
                        theTarget.IDVATReverseChargeType
                        ).IDCountry == theTarget.IDCountry;
                    // A mismatch is returned as a failure carrying the localized message, not as a
                    // plain false.
                    if (!ret.Result)
                        return RuleResult.Failure(Resources.ItemTax_VATReverseChargeCountryValidation);
                }
            return ret;
        }

        #endregion

        #region Factory Methods

        internal static ItemTax Get(DataMap map)
        {
            return new ItemTax(map);
        }

        #endregion

        #region Data Access

        private ItemTax(SerializationInfo info, StreamingContext context) : base(info, context) { }
        private ItemTax(DataMap map) { Fetch(map); }

        // constructor not callable, must use factory methods
        private ItemTax() { /* require use of factory method */ }

        private void Fetch(DataMap map)
        {
            this.FetchValues(map);

            // Fetched rows match the database, so they are marked old to avoid being written again
            // as inserts.
            MarkOld();
        }

        /// <summary>
        /// Update ItemTax object into database.
        /// </summary>
        internal void Update()
        {
            // A clean tax is skipped, which avoids a database call.
            if (!this.IsDirty)
                return;

            // pItemTax_IUD handles all writes for this tax. Fields marked Insert(false) or
            // Update(false) are not passed to it.
            this.Update("pItemTax_IUD");

            // Marked old after the write so a repeated save does not send it again.
            MarkOld();
        }

        /// <summary>
        /// Marks a removed, changed ItemTax object as new.
        /// </summary>
        internal void DeleteSelf()
        {
            // Only a removed tax that is dirty and already stored is marked as new. Any other
            // removed tax returns without change.
            if (!this.IsDirty || IsNew)
                return;

            this.MarkNew();
        }

        #endregion
    }
}
