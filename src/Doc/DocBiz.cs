/*
 * Exposes the VAT date, price totals, rounding and staff discount of a business document as views
 * over named entries in DocDateCollection and DocPriceCollection, with decimal.MinValue and
 * int.MinValue marking a side or value as unset. Public setters write through their Internal
 * counterparts and call IDocBizService only when the value actually changed. Internal setters
 * create a missing entry on first write and raise change notifications for the derived properties
 * that read it. Tax and currency values come from the field manager, with display text looked up
 * in the "CurrencyX" dial. Permission overrides narrow which properties may be read or written.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using VELVITO.Library.Common;
using VELVITO.Library;
using Collections = System.Collections.Concurrent;
using AvalancheX.Services;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Library;
using AvalancheX.Data;
using System.Data.SqlClient;

namespace VELVITO.Library.Doc {
    [Serializable]
    public abstract partial class DocBiz<T, C, B> : DocEdit, IDocBiz where T : FlowItemCollection<T, C> where C : FlowItem<C> where B: DocBizCond {
        #region Constants
        #endregion
        public abstract int IDUnitRole { get; }
        public abstract int IDCurrencyComputeRole { get; }
        public abstract int IDPriceListValueRole { get; }
        /// <summary>
        /// Reading this directly assumes the field is loaded; IDOrderingType checks
        /// FieldHasValue(DocBizCondProperty) first for that reason.
        /// </summary>
        public abstract B DocBizCond { get; }

        #region Data Properties
        /// <summary>
        /// The change check compares against the Internal getter, which can fall back to the
        /// Document date. If the VAT entry is missing and the new value differs from that fallback,
        /// the Internal setter throws.
        /// </summary>
        public System.DateTime VATDate {
            get { return VATDateInternal; }
            set {
                if (VATDateInternal != value) {
                    VATDateInternal = value;

                    // Event handeling
                    ServiceProvider.GetService<IDocBizService>().VATDateChanged(this);
                }
            }
        }
        /// <summary>
        /// The VAT-type date wins unless it is missing or MinValue; then the Document-type date is
        /// used. The result is MinValue when neither gives a date.
        /// </summary>
        public DateTime VATDateInternal {
            get {
                DateTime d = DateTime.MinValue;
                DocDate dn = this.DocDateCollection.FirstOrDefault(p => p.IDDateType == DateType.VAT);
                if (dn != null) d = dn.Date;
                if (d == DateTime.MinValue) {
                    dn = this.DocDateCollection.FirstOrDefault(p => p.IDDateType == DateType.Document);
                    if (dn != null) d = dn.Date;
                }
                return d;
            }
            set {
                // The permission check runs before any lookup, so a denied write never reaches the
                // missing-entry exception below.
                CanWriteProperty(VATDateProperty.Name, true);
                // This setter only updates an existing VAT entry and never creates one; with no
                // VAT entry it throws InvalidOperationException.
                DocDate dn = this.DocDateCollection.FirstOrDefault(p => p.IDDateType == DateType.VAT);
                if (dn != null) {
                    if (dn.Date != value) {
                        dn.Date = value;
                        this.OnPropertyChanged("VATDate");
                        // The tax rule and tax currency rate are re-derived only when the updated
                        // entry is valid, so an invalid date leaves them as they were.
                        if (dn.IsValid) {
                            ResetIDTaxRule();
                            ResetIDCurrencyRateTax();
                        }
                    }
                }
                else { throw new InvalidOperationException(); }
            }
        }

        /// <summary>
        /// Reads 0 when no "PriceTotal" entry exists. The setter captures the old value before
        /// writing, so the service is notified only on a real change.
        /// </summary>
        public virtual decimal PriceTotalInclVAT {
            get {
                decimal d = 0;
                if (DocPriceCollection.DocPriceExists("PriceTotal")) {
                    d = DocPriceCollection["PriceTotal"].ValueInclVAT;
                }
                return d;
            }
            set {
                decimal oldValue = PriceTotalInclVATInternal;
                PriceTotalInclVATInternal = value;
                if (oldValue != value) {

                    // Event handeling
                    ServiceProvider.GetService<IDocBizService>().PriceTotalInclVATChanged(this);
                }
            }
        }

        /// <summary>
        /// On first write the entry is created with the excl-VAT side set to decimal.MinValue as
        /// unset. PriceTotalWithoutRoundInclVAT is notified too because it derives from this value.
        /// </summary>
        protected decimal PriceTotalInclVATInternal {
            get {
                decimal d = 0;
                if (DocPriceCollection.DocPriceExists("PriceTotal")) {
                    d = DocPriceCollection["PriceTotal"].ValueInclVAT;
                }
                return d;
            }
            set {
                if (!DocPriceCollection.DocPriceExists("PriceTotal")) {
                    DocPriceCollection.AddNew("PriceTotal", value, decimal.MinValue);
                    OnPropertyChanged("PriceTotalInclVAT");
                    OnPropertyChanged("PriceTotalWithoutRoundInclVAT");
                } else {
                    if (DocPriceCollection["PriceTotal"].ValueInclVAT != value) {
                        DocPriceCollection["PriceTotal"].ValueInclVAT = value;
                        OnPropertyChanged("PriceTotalInclVAT");
                        OnPropertyChanged("PriceTotalWithoutRoundInclVAT");
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the incl-VAT total, but on the excl-VAT side of the "PriceTotal" entry.
        /// </summary>
        public virtual decimal PriceTotalExclVAT {
            get {
                decimal d = 0;
                if (DocPriceCollection.DocPriceExists("PriceTotal")) {
                    d = DocPriceCollection["PriceTotal"].ValueExclVAT;
                }
                return d;
            }
            set {
                decimal oldValue = PriceTotalExclVATInternal;
                PriceTotalExclVATInternal = value;
                if (oldValue != value) {

                    // Event handeling
                    ServiceProvider.GetService<IDocBizService>().PriceTotalExclVATChanged(this);
                }
            }
        }

        protected decimal PriceTotalExclVATInternal {
            get {
                decimal d = 0;
                if (DocPriceCollection.DocPriceExists("PriceTotal")) {
                    d = DocPriceCollection["PriceTotal"].ValueExclVAT;
                }
                return d;
            }
            set {
                if (!DocPriceCollection.DocPriceExists("PriceTotal")) {
                    // A newly created entry gets MinValue on its incl-VAT side, so a later
                    // incl-VAT read returns MinValue rather than 0.
                    DocPriceCollection.AddNew("PriceTotal", decimal.MinValue, value);
                    OnPropertyChanged("PriceTotalExclVAT");
                    OnPropertyChanged("PriceTotalWithoutRoundExclVAT");
                }
                else {
                    if (DocPriceCollection["PriceTotal"].ValueExclVAT != value) {
                        DocPriceCollection["PriceTotal"].ValueExclVAT = value;
                        OnPropertyChanged("PriceTotalExclVAT");
                        OnPropertyChanged("PriceTotalWithoutRoundExclVAT");
                    }
                }
            }
        }

        /// <summary>
        /// The setter has no service callback. It notifies the with-payment and without-round
        /// totals because both are computed from the rounding amount.
        /// </summary>
        public virtual decimal PriceTotalRoundInclVAT {
            get {
                decimal d = 0;
                if (DocPriceCollection.DocPriceExists("PriceTotalRound")) {
                    d = DocPriceCollection["PriceTotalRound"].ValueInclVAT;
                }
                return d;
            }
            set {
                if (!DocPriceCollection.DocPriceExists("PriceTotalRound")) {
                    DocPriceCollection.AddNew("PriceTotalRound", value, decimal.MinValue);
                    OnPropertyChanged("PriceTotalRoundInclVAT");
                    OnPropertyChanged("PriceTotalRoundWithPaymentInclVAT");
                    OnPropertyChanged("PriceTotalWithoutRoundInclVAT");
                } else {
                    if (DocPriceCollection["PriceTotalRound"].ValueInclVAT != value) {
                        DocPriceCollection["PriceTotalRound"].ValueInclVAT = value;
                        OnPropertyChanged("PriceTotalRoundInclVAT");
                        OnPropertyChanged("PriceTotalRoundWithPaymentInclVAT");
                        OnPropertyChanged("PriceTotalWithoutRoundInclVAT");
                    }
                }

            }
        }

        /// <summary>
        /// Unlike the incl-VAT rounding setter, this one does not notify a with-payment property.
        /// </summary>
        public virtual decimal PriceTotalRoundExclVAT {
            get {
                decimal d = 0;
                if (DocPriceCollection.DocPriceExists("PriceTotalRound")) {
                    d = DocPriceCollection["PriceTotalRound"].ValueExclVAT;
                }
                return d;
            }
            set {
                if (!DocPriceCollection.DocPriceExists("PriceTotalRound")) {
                    DocPriceCollection.AddNew("PriceTotalRound", decimal.MinValue, value);
                    OnPropertyChanged("PriceTotalRoundExclVAT");
                    OnPropertyChanged("PriceTotalWithoutRoundExclVAT");
                }
                else {
                    if (DocPriceCollection["PriceTotalRound"].ValueExclVAT != value) {
                        DocPriceCollection["PriceTotalRound"].ValueExclVAT = value;
                        OnPropertyChanged("PriceTotalRoundExclVAT");
                        OnPropertyChanged("PriceTotalWithoutRoundExclVAT");
                    }
                }
            }
        }

        /// <summary>
        /// Sums the negated prices of payment lines with account type 60 in the document's
        /// currency. For example, prices -0.40 and 0.10 give 0.40 - 0.10 = 0.30. It returns 0 when
        /// there is no payment flow or no line matches.
        /// </summary>
        public decimal RoundPayment {
            get {
                FlowForPayment flowForPayment = FlowForPayment;
                if (flowForPayment != null) {
                    return flowForPayment.FlowPaymentCollection.Where(p => p.IDAccountType == 60 && p.IDCurrency == IDCurrency).Select(p => -p.Price).DefaultIfEmpty(0).Sum();
                }
                else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Rounding amount plus RoundPayment. For example, a rounding of 0.40 with a RoundPayment
        /// of -0.40 gives 0.
        /// </summary>
        public virtual decimal PriceTotalRoundWithPaymentInclVAT {
            get {
                return PriceTotalRoundInclVAT + RoundPayment;
            }
        }

        /// <summary>
        /// An absent entry reads as 0, but an entry created from the opposite side holds MinValue
        /// here. In that case the total is returned as is rather than subtracting the sentinel.
        /// Otherwise, a total of 100.40 with a rounding of 0.40 gives 100.00.
        /// </summary>
        public decimal PriceTotalWithoutRoundInclVAT {
            get {
                if (PriceTotalInclVAT == decimal.MinValue
                    || PriceTotalRoundInclVAT == decimal.MinValue) {
                    return PriceTotalInclVAT;
                } else { 
                    return PriceTotalInclVAT - PriceTotalRoundInclVAT;
                }
            }           
        }

        /// <summary>
        /// Same rule on the excl-VAT side: when either value is MinValue, the total is returned
        /// unchanged.
        /// </summary>
        public decimal PriceTotalWithoutRoundExclVAT {
            get {
                if (PriceTotalExclVAT == decimal.MinValue
                    || PriceTotalRoundExclVAT == decimal.MinValue) {
                    return PriceTotalExclVAT;
                } else { 
                    return PriceTotalExclVAT - PriceTotalRoundExclVAT;
                }
            }            
        }

        public int DiscountPriceTotalSTAFFIDDiscountReasonType {
            get { return DiscountPriceTotalSTAFFIDDiscountReasonTypeInternal; }
            set {
                CanWriteProperty(DiscountPriceTotalSTAFFIDDiscountReasonTypeProperty.Name, true);
                DiscountPriceTotalSTAFFIDDiscountReasonTypeInternal = value;
            }
        }
        /// <summary>
        /// Reads int.MinValue when no "DiscountPriceTotalSTAFF" entry exists. Creating the entry
        /// leaves both its prices at MinValue and only sets the reason type. The note is notified
        /// along with the reason type.
        /// </summary>
        public int DiscountPriceTotalSTAFFIDDiscountReasonTypeInternal {
            get {
                int i = int.MinValue;
                if (DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF")) {
                    i = DocPriceCollection["DiscountPriceTotalSTAFF"].IDDiscountReasonType;
                }
                return i;
            }
            set {
                if (!DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF")) {
                    DocPriceCollection.AddNew("DiscountPriceTotalSTAFF", decimal.MinValue, decimal.MinValue).IDDiscountReasonType = value;
                    OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                    OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                } else {
                    if (DocPriceCollection["DiscountPriceTotalSTAFF"].IDDiscountReasonType != value) {
                        DocPriceCollection["DiscountPriceTotalSTAFF"].IDDiscountReasonType = value;
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                    }
                }

            }
        }

        /// <summary>
        /// The old rate is read before the write, so the service callback fires only when the
        /// stored rate actually changes.
        /// </summary>
        public decimal DiscountPriceTotalSTAFFRate {
            get { return DiscountPriceTotalSTAFFRateInternal; }
            set {
                CanWriteProperty(DiscountPriceTotalSTAFFRateProperty.Name, true);
                decimal oldRate = DiscountPriceTotalSTAFFRateInternal;
                DiscountPriceTotalSTAFFRateInternal = value;
                if (oldRate != value) {

                    // Event handeling
                    ServiceProvider.GetService<IDocBizService>().DiscountPriceTotalSTAFFRateChanged(this);
                }
            }
        }



        



        

       

        

       


       

        

        






       

        


        /// <summary>
        /// Stored in the field manager rather than in the date or price collections, so it goes
        /// through the standard read and set-property path.
        /// </summary>
        public int IDTaxRule {
            get { return ReadProperty(IDTaxRuleProperty); }
            set { SetProperty(IDTaxRuleProperty, value); }
        }

        public int IDTaxBizType {
            get { return ReadProperty(IDTaxBizTypeProperty); }
            set { SetProperty(IDTaxBizTypeProperty, value); }
        }

        /// <summary>
        /// Read-only here; it is reset through ResetIDCurrencyRateTax when a valid VAT date is
        /// written.
        /// </summary>
        public int IDCurrencyTax {
            get { return ReadProperty(IDCurrencyTaxProperty); }
        }
        public string CurrencyTaxCode {
            get {
                // int.MinValue means no tax currency, so the dial lookup is skipped and empty text
                // is returned.
                if (IDCurrencyTax == int.MinValue) { return string.Empty; }
                return (string)GetContainerDial("CurrencyX").GetEntry("ID", IDCurrencyTax).Code;
            }
        }

        public int IDCurrencyRateTax {
            get { return ReadProperty(IDCurrencyRateTaxProperty); }
        }

        public decimal CurrencyRateTaxQuantity {
            get { return ReadProperty(CurrencyRateTaxQuantityProperty); }
        }
        public decimal CurrencyRateTaxRate {
            get { return ReadProperty(CurrencyRateTaxRateProperty); }
        }
        /// <summary>
        /// Prints the reciprocal of the stored rate, rounded by PriceRoundDial to a 0.00001 step,
        /// followed by the currency's SG value. For example, a rate of 0.04 gives 1 / 0.04 = 25,
        /// shown with five decimals.
        /// </summary>
        public string CurrencyRateTaxRateFormatted {
            get {
                if (IsCurrencyRateTaxRatePrintable) {
                    decimal d = ReadProperty(CurrencyRateTaxRateProperty);
                    object sg = GetContainerDial("CurrencyX").GetEntry("ID", IDCurrencyTax).GetPropertyValue("SG");
                    return string.Format("{0:n5} {1}", PriceRoundDial.Round(1 / d, 0.00001m), sg);
                }
                else {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// True only when the tax currency is set, differs from the document currency and has a
        /// positive rate. The positive-rate check keeps the reciprocal in the formatted text from
        /// dividing by zero.
        /// </summary>
        public bool IsCurrencyRateTaxRatePrintable {
            get {
                return IDCurrency !=  IDCurrencyTax && ReadProperty(CurrencyRateTaxRateProperty) > 0 && IDCurrencyTax != int.MinValue;
            }
        }
        public decimal CurrencyRateTaxRatePriceTotal {
            get {
                return GetVATNumCheckInclVATSum();
            }
        }
        /// <summary>
        /// decimal.MinValue from the sum means nothing to show, so empty text is returned. Any
        /// other value is printed with two decimals and the tax currency's SG value.
        /// </summary>
        public string CurrencyRateTaxRatePriceTotalFormatted {
            get {
                if ( CurrencyRateTaxRatePriceTotal != decimal.MinValue) {                    
                    object sg = GetContainerDial("CurrencyX").GetEntry("ID", IDCurrencyTax).GetPropertyValue("SG");
                    return string.Format("{0:n2} {1}", CurrencyRateTaxRatePriceTotal, sg);
                }
                else {
                    return string.Empty;
                }
            }
        }

        public int IDVATCalcType {
            get { return ReadProperty(IDVATCalcTypeProperty); }
        }

        public bool OSSMode {
            get { return ReadProperty(OSSModeProperty); }
        }

        

        

        

        

        

        

        

        
        

        

        

        

       

        

        
        

        

        
     


        /// <summary>
        /// Returns the resource note only for tax business types 20 and 30; any other type,
        /// including unset, gives empty text.
        /// </summary>
        public string TaxBizTypeDocNote {
            get {
                int id = IDTaxBizType;
                if (id == 20 || id == 30) {
                    return BRATEREX.Library.Properties.Resources.DocBiz_TaxBizTypeDocNote;
                }
                else {
                    return string.Empty;
                }
            }
        }


       



        /// <summary>
        /// Defaults to false here; derived documents override it.
        /// </summary>
        public virtual bool CanFlowBizPriceUnitCheck() { return false; }

        /// <summary>
        /// The base setter discards any assigned value, so the property stays false unless a
        /// derived class overrides both accessors.
        /// </summary>
        public virtual bool IsAmountRestStoreEnabled { get { return false; } protected set { } }

        #endregion

        #region Child Properties      







        #endregion

        /// <summary>
        /// Defaults to int.MinValue, the same unset marker used elsewhere in this class.
        /// </summary>
        public virtual int IDContactPartner {
            get {
                return int.MinValue;
            }
        }

        public int IDOrderingType {
            get {
                if (!FieldManager.FieldHasValue(DocBizCondProperty)) { return int.MinValue; }
                return DocBizCond.IDOrderingType;
            }
        }

        public virtual bool HandleGifts { get { return false; } }

        /// <summary>
        /// Builds a new single-element array on every read, so callers can change the result
        /// without affecting later reads.
        /// </summary>
        public virtual int[] IDItemTypeTable { get { return new int[] { 2001 }; } }

        public virtual bool IsIBODCardIDEnabled { get { return false; } }

        public virtual string IBODCardID { get { return string.Empty; } set { } }

        #region DataBusiness
        private bool _suppressBizDocRecalc = false;  //Enables to disable RecalcBizDocPrice (DocPriceCollection and FlowBiz prices)  

        private bool _suppressValidateVATReverseCharge = false;  //Enables to disable ValidateVATReverseCharge in recalc methods  
        public virtual bool CanValidateVATReverseCharge { get { return false; } }

        private bool _suppressValidateVATNumCheck = false;  //Enables to disable ValidateVATNumCheck in recalc methods
        public virtual bool CanValidateVATNumCheck { get { return false; } }

        /// <summary>
        /// Derived documents supply the flow-line collection, both for a new document and for
        /// loading an existing one.
        /// </summary>
        protected abstract void CreateFlowCollection();
        protected abstract void FetchFlowCollection();
        #endregion

        #region CrudOverides
        /// <summary>
        /// Blocks deletion when the debt payment flow of object type 20060 has account-type 80
        /// lines whose prices, ignoring MinValue ones, sum to a non-zero amount. For example, lines
        /// of 50 and -50 sum to 0, so the decision falls through to the base rule.
        /// </summary>
        public override bool CanDeleteDoc() {
            if (HasFlowForDebtPaymentCollection) {
                FlowForPayment paymentFlow = FlowForDebtPaymentCollection.FirstOrDefault(f => f.IDObjectType == 20060) as FlowForPayment;
                if (paymentFlow != null) {
                    if (paymentFlow.FlowPaymentCollection.Where(p => p.IDAccountType == 80 && p.Price != decimal.MinValue).Select(p => p.Price).DefaultIfEmpty(0).Sum() != 0) {
                        return false;
                    }
                }
            }
            return base.CanDeleteDoc();
        }        
        #endregion

        #region Interface Realization
        /// <summary>
        /// The two cancel-reason properties are always hidden here, even when the base class would
        /// allow reading them.
        /// </summary>
        public override bool CanReadProperty(string propertyName) {
            bool result = base.CanReadProperty(propertyName);
            if (result) {
                if (propertyName == "IDDocCancelReasonType" || propertyName == "DocCancelReasonNote") {
                    result = false;
                }
            }
            return result;
        }

        public override bool CanWriteProperty(string propertyName) {
            switch (propertyName) {
                case "IDTaxBizType":
                    // The tax business type can change only before any flow lines exist, because
                    // those lines carry per-line VAT.
                    return !IsReadOnly && FlowCollection.Count == 0;
                case "DeliveryDate":
                case "PayDate":
                    // Before the date collection is loaded the base rule decides. Once it is
                    // loaded, its read-only state decides alone, without the base check.
                    if (!FieldManager.FieldHasValue(DocEdit.DocDateCollectionProperty)) {
                        return base.CanWriteProperty(propertyName);
                    }
                    else {
                        return !DocDateCollection.IsReadOnly;
                    }
                case "DiscountPriceTotalInclVATSTAFF":
                case "DiscountPriceTotalExclVATSTAFF":
                case "DiscountPriceTotalADDCOSTSRate":
                case "DiscountPriceTotalADDCOSTSNote":
                case "DiscountPriceTotalSTAFFNote":
                case "DiscountPriceTotalSTAFFIDDiscountReasonType":
                case "DiscountPriceTotalInclVATADDCOSTS":
                case "DiscountPriceTotalExclVATADDCOSTS":
                case "DiscountPriceTotalPARTNERRate":
                case "DiscountPriceTotalPAYMENTRate":                
                    // These discount fields also require the document itself not to be read-only,
                    // on top of the base permission.
                    return ( base.CanWriteProperty(propertyName) && !IsReadOnly);
                case "DiscountPriceTotalSTAFFRate":
                    // Writing the staff rate also requires the staff incl-VAT discount amount to
                    // be writable, since the two describe the same discount.
                    return (base.CanWriteProperty(propertyName) && base.CanWriteProperty("DiscountPriceTotalInclVATSTAFF") && !IsReadOnly);
                default:
                    return base.CanWriteProperty(propertyName);
            }
        }
        #endregion
        
        #region EET Properties
        #endregion

        #region Fiscal Properties

        #endregion        

        #region B2B Properties
        /// <summary>
        /// These B2B settings are static, so they are shared by every document instance in the
        /// process.
        /// </summary>
        public static string POSNumber { get; set; }
        public static string FiscalPrinterIP { get; set; }
        public static int FiscalPrinterPort { get; set; }
        public static string FiscalPrinterType { get; set; }
        #endregion

        /// <summary>
        /// Marked NonSerialized, so a copy made by serialization starts with this flag false.
        /// </summary>
        [NonSerialized]
        private bool _vatNumCheckCustomerChanged;

        /// <summary>
        /// Yields one (VAT ID, rate, percent text) tuple per distinct combination, since Tuple
        /// compares by value. For example, three lines at 21% and one at 0% under their own IDs
        /// give two tuples. It throws InvalidOperationException when there are no flow lines.
        /// </summary>
        public IEnumerable<Tuple<int, decimal, string>> FlowVATRateList {
            get {
                if (FlowCollection.Count > 0) {
                    return FlowCollection.Select(f => new Tuple<int, decimal, string>(f.IDTaxVAT, f.TaxVATRate, f.TaxVATRate.ToString("P2"))).Distinct();
                }
                throw new InvalidOperationException();
            }
        }
    }
}
