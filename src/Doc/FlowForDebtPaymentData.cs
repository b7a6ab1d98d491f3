/*
 * Represents one selectable flow row offered for payment or advance application, filled from a
 * DataMap and afterwards mostly read-only. LoadPrices converts the row's price into the document
 * currency and seeds PriceApply with its absolute value. A validation rule keeps a selected row's
 * PriceApply positive and no larger than that converted amount. The batch AddNew in
 * FlowForDebtPaymentCollection reads these properties to build the matching flows.
 */
using AvalancheX;
using AvalancheX.Data;
using System;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class FlowForDebtPaymentData : BusinessBase<FlowForDebtPaymentData>
    {
        /// <summary>
        /// Every registered field except IDFlowAdvance carries Insert(false) and Update(false)
        /// metadata; IDFlow is the source flow ID that the flows built from this row reference.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber, Resources.Doc_Number, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> PaymentDateProperty = RegisterProperty<DateTime>(p => p.PaymentDate, Resources.FlowForDebtPaymentData_PaymentDate, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceProperty = RegisterProperty<decimal>(p => p.Price, Resources.FlowForDebtPayment_Price, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, Resources.FlowBiz_IDCurrency, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceDocCurrencyProperty = RegisterProperty<decimal>(p => p.PriceDocCurrency, Resources.FlowForDebtPaymentData_PriceDocCurrency, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTaxVATProperty = RegisterProperty<int>(p => p.IDTaxVAT, Resources.FlowBiz_TaxVATRate, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> TaxVATRateProperty = RegisterProperty<decimal>(p => p.TaxVATRate, Resources.FlowBiz_TaxVATRate, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> NoteProperty = RegisterProperty<string>(p => p.Note, Resources.FlowBiz_FlowNote, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        /// <summary>
        /// PriceApply and IsSelected are the only properties with public setters; all the others
        /// are read-only after loading.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceApplyProperty = RegisterProperty<decimal>(p => p.PriceApply, Resources.FlowForDebtPaymentData_AdvanceApplyPrice, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDFlowAdvanceProperty = RegisterProperty<int>(p => p.IDFlowAdvance);
        private static AvalancheX.Business.FieldManager.IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => p.IsSelected, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });

        public int IDFlow => this.ReadProperty(IDFlowProperty);
        public int IDObjectType => this.ReadProperty(IDObjectTypeProperty);
        public string DocNumber => this.ReadProperty(DocNumberProperty);
        public DateTime PaymentDate => this.ReadProperty(PaymentDateProperty);
        public decimal Price => this.ReadProperty(PriceProperty);
        public int IDCurrency => this.ReadProperty(IDCurrencyProperty);
        public decimal PriceDocCurrency => this.ReadProperty(PriceDocCurrencyProperty);
        public int IDTaxVAT => this.ReadProperty(IDTaxVATProperty);
        public decimal TaxVATRate => this.ReadProperty(TaxVATRateProperty);
        public string Note => this.ReadProperty(NoteProperty);

        public decimal PriceApply
        {
            get => this.ReadProperty(PriceApplyProperty);
            set => this.SetProperty(PriceApplyProperty, value);
        }

        private int IDFlowAdvance => this.ReadProperty(IDFlowAdvanceProperty);

        public bool IsSelected
        {
            get => base.ReadProperty(IsSelectedProperty);
            set => base.SetProperty(IsSelectedProperty, value);
        }

        /// <summary>
        /// Fills PriceDocCurrency and PriceApply for a document in docIDCurrency, and int.MinValue
        /// as the document currency raises ArgumentException. A price of exactly -1.0 skips the
        /// currency check and leaves PriceDocCurrency at -1 with PriceApply 1. Otherwise the
        /// currencies must match, or NotImplementedException is thrown. For example, a price of -80
        /// in the document's currency gives PriceDocCurrency -80 and PriceApply 80.
        /// </summary>
        internal void LoadPrices(int docIDCurrency)
        {
            if (docIDCurrency == int.MinValue)
                throw new ArgumentException("docIDCurrency");

            var flowPriceDocCurrency = -1.0M;
            if (this.Price != -1.0M)
                if (this.IDCurrency == docIDCurrency)
                    flowPriceDocCurrency = this.Price;
                else
                    throw new NotImplementedException();

            this.LoadProperty(FlowForDebtPaymentData.PriceDocCurrencyProperty, flowPriceDocCurrency);
            // Applying starts from the whole amount, made positive so that the validation rule's
            // lower bound holds for negative prices as well.
            this.LoadProperty(FlowForDebtPaymentData.PriceApplyProperty, Math.Abs(flowPriceDocCurrency));
        }

        /// <summary>
        /// Registers the PriceApply check and names PriceApply as dependent on IsSelected, since
        /// the check's outcome reads IsSelected.
        /// </summary>
        protected override void  AddBusinessRules()
        {
            ValidationRules.AddRule(ValidatePriceApply, new AvalancheX.Validation.RuleArgs(FlowForDebtPaymentData.PriceApplyProperty));
            ValidationRules.AddDependentProperty(IsSelectedProperty, FlowForDebtPaymentData.PriceApplyProperty);
        }


        /// <summary>
        /// An unselected row always passes, and so does a target that is not a
        /// FlowForDebtPaymentData. A selected row needs 0 &lt; PriceApply &lt;= |PriceDocCurrency|:
        /// with PriceDocCurrency -80, values from 0.01 to 80 pass while 0 and 80.01 fail with the
        /// resource error text.
        /// </summary>
        private static AvalancheX.Validation.RuleResult ValidatePriceApply(object target, AvalancheX.Validation.RuleArgs e)
        {
            var res = true;
            var fdp = target as FlowForDebtPaymentData;
            if (fdp != null)
                res = !fdp.IsSelected || ((fdp.PriceApply > 0) &&
                       (fdp.PriceApply <= Math.Abs(fdp.PriceDocCurrency)));
            return res
                ? AvalancheX.Validation.RuleResult.Success
                : AvalancheX.Validation.RuleResult.Failure(Resources.FlowForDebtPaymentData_PriceApplyErrorText);
        }


        /// <summary>
        /// Builds a row from one fetched DataMap through the private constructor.
        /// </summary>
        internal static FlowForDebtPaymentData Get(DataMap map)
        {
            return new FlowForDebtPaymentData(map);
        }

        private FlowForDebtPaymentData(DataMap map)
        {
            Fetch(map);
        }

        private FlowForDebtPaymentData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Copies the map's values, then calls MarkOld so the row counts as an existing object
        /// rather than a new one.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
    }
}
