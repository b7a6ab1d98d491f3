/*
 * Extends the business document with a lazily loaded price collection, currency and country
 * lookups, read-only propagation, tax-type and tax-currency resets, closing with fiscal and EET
 * tax records, deletion of flows, change logging and validation rule setup. Setting IsReadOnly or
 * SuppressReadOnly pushes the flag through ResolveChildrenReadOnly to the price, VAT, flow,
 * condition and debt-payment collections. ResetIDTaxBizType works out the tax business type from
 * the seller and customer countries, then reloads the tax rule and, from the rule's tax currency,
 * the tax exchange rate; the async variants follow the same chain. Closing runs the fiscal step
 * before the close and the EET step after it.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Validation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VECTON.Library.Properties;
using VELVITO.Library.Doc;
using VELVITO.Library.Tax;
using static VECTON.Library.Modules.MME.Mme.MME;
using static VECTON.Library.Modules.TDP.TaxDoc.TDP;

namespace VELVITO.Library.Doc
{
    public abstract partial class DocBiz<T, C, B> : DocEdit, IDocBiz, ILogChangeCustomizer
        where T : FlowItemCollection<T, C>
        where C : FlowItem<C>
        where B : DocBizCond
    {
        #region Business Properties

        /// <summary>
        /// Loaded on first read and cached after that. An existing document fetches its prices by
        /// IDDoc, and a new one creates a collection through DocPriceCollection.New.
        /// </summary>
        public DocPriceCollection DocPriceCollection
        {
            get
            {
                if (!FieldManager.FieldHasValue(DocPriceCollectionProperty))
                {
                    if (!IsNew)
                        LoadProperty(DocPriceCollectionProperty, DocPriceCollection.Get(IDDoc));
                    else
                        LoadProperty(DocPriceCollectionProperty, DocPriceCollection.New(IDDoc));
                }
                return ReadProperty(DocPriceCollectionProperty);
            }
        }

        /// <summary>
        /// Unlike the price collection, nothing loads this on read, so it may be unset;
        /// ResolveDocVATReadOnly checks FieldHasValue before it touches the collection.
        /// </summary>
        public DocVATCollection DocVATCollection
        {
            get { return ReadProperty(DocVATCollectionProperty); }
        }

        /// <summary>
        /// Int32.MinValue marks a missing condition object, and CurrencyCode turns it into an empty
        /// string instead of running a lookup.
        /// </summary>
        public virtual int IDCurrency { get { return this.DocBizCond == null ? Int32.MinValue : this.DocBizCond.IDCurrency; } }

        public string CurrencyCode
        {
            // Looks the code up in the CurrencyX dial by ID. The MinValue check keeps the lookup
            // from running when there is no currency.
            get { return (IDCurrency == Int32.MinValue) ? String.Empty : this.GetContainerDial("CurrencyX").GetEntry("ID", IDCurrency).Code; }
        }

        /// <summary>
        /// Int32.MinValue here makes ResetIDTaxBizType fall back to Domestic.
        /// </summary>
        public virtual int IDCountry { get { return this.DocBizCond == null ? Int32.MinValue : this.DocBizCond.IDCountry; } }

        public virtual int IDPayType { get { return this.DocBizCond == null ? Int32.MinValue : this.DocBizCond.IDPayType; } }

        public string CountryCode
        {
            get { return (IDCountry == Int32.MinValue) ? String.Empty : this.GetContainerDial("CountryX").GetEntry("ID", IDCountry).Code; }
        }

        /// <summary>
        /// The bank-account currency defaults to the document currency; subclasses may override it.
        /// </summary>
        public virtual int IDCurrencyBankAccount { get { return IDCurrency; } }

        #endregion //Business Properties

        #region Doc Closing

        /// <summary>
        /// After the base close, each flow still in Opened moves to Ready; flows in any other state
        /// keep their state.
        /// </summary>
        protected override void AfterClose()
        {
            base.AfterClose();

            foreach (var f in FlowCollection.Where(f => f.IDState == (int)EState.Opened))
                f.SetIDState((int)EState.Ready);
        }

        public override bool IsClosable
        {
            // A document with no flows can never close. Example: two flows with
            // PaymentLeftPriceTotal of 10.00 stay unclosable until the remaining amount is exactly
            // zero.
            get { return base.IsClosable && this.FlowCollection.Count > 0 && PaymentLeftPriceTotal == decimal.Zero; }
        }

        #endregion //Doc closing

        #region Business Rules

        public override bool SuppressReadOnly
        {
            get { return base.SuppressReadOnly; }
            // Every set, even to the same value, re-runs ResolveChildrenReadOnly so the child
            // collections follow the document.
            set
            {
                base.SuppressReadOnly = value;
                ResolveChildrenReadOnly();
            }
        }

        /// <summary>
        /// These flags are plain backing fields; setting one triggers no recalculation or
        /// validation here.
        /// </summary>
        public bool SuppressBizDocRecalc { get { return _suppressBizDocRecalc; } set { _suppressBizDocRecalc = value; } }
        public bool SuppressValidateVATReverseCharge { get { return _suppressValidateVATReverseCharge; } set { _suppressValidateVATReverseCharge = value; } }
        public bool SuppressValidateVATNumCheck { get { return _suppressValidateVATNumCheck; } set { _suppressValidateVATNumCheck = value; } }

        public override bool IsReadOnly
        {
            get { return base.IsReadOnly; }
            set
            {
                base.IsReadOnly = value;
                ResolveChildrenReadOnly();
            }
        }

        /// <summary>
        /// The document is read-only when it is closed, deleted, or the current branch is not its
        /// owner. Assigning IsReadOnly then cascades the result to the children.
        /// </summary>
        protected void ResolveIsReadOnly()
        {
            IsReadOnly = IsClosed || IsDocDeleted || !IsCurrentOwnerBranch;
        }

        /// <summary>
        /// Defaults to false; subclasses may override it.
        /// </summary>
        protected virtual bool IsPaymentLeftAllowedOnClosing
        {
            get { return false; }
        }

        public virtual void ResolveDocVATReadOnly()
        {
            if (FieldManager.FieldHasValue(DocVATCollectionProperty))
                DocVATCollection.IsReadOnly = IsReadOnly;
        }

        /// <summary>
        /// Reading DocPriceCollection goes through its lazy getter, so this call can load prices.
        /// VAT is touched only when it is already loaded, and debt payments only when
        /// HasFlowForDebtPaymentCollection is true.
        /// </summary>
        private void ResolveChildrenReadOnly()
        {
            DocPriceCollection.IsReadOnly = IsReadOnly;
            ResolveDocVATReadOnly();
            FlowCollection.IsReadOnly = IsReadOnly;
            ResolveDocBizCondReadOnly();
            if (HasFlowForDebtPaymentCollection)
                FlowForDebtPaymentCollection.IsReadOnly = IsReadOnly;
        }

        public virtual void ResolveDocBizCondReadOnly()
        {
            // The conditions lock once any flow exists, or when FlowCollection is null, even on an
            // editable document. Example: an editable document with one flow still gets read-only
            // conditions.
            DocBizCond.IsReadOnly = IsReadOnly || FlowCollection == null || FlowCollection.Count > 0;
            // On a closed document the payment type stays editable only on its creation day,
            // checked against DateTimeSupport.CESTToday; an open document never locks it here.
            DocBizCond.IDPaymentTypeIsReadOnly = IsClosed && !CreateTime.Date.Equals(DateTimeSupport.CESTToday);
            DocBizCond.IDOrderingTypeIsReadOnly = IsReadOnly || IsClosed;
        }

        /// <summary>
        /// The number stays editable on the creation day even when the document is read-only. The
        /// FieldExists check skips documents that lack the number collection field.
        /// </summary>
        protected override void ResolveDocNumberReadOnly()
        {
            if (FieldManager.FieldExists(DocNumberCollectionProperty))
                this.DocNumberCollection.IsReadOnly = IsReadOnly && !CreateTime.Date.Equals(DateTimeSupport.CESTToday);
        }

        /// <summary>
        /// Same creation-day rule as the document number, applied to the date collection.
        /// </summary>
        protected override void ResolveDocDateReadOnly()
        {
            if (FieldManager.FieldExists(DocDateCollectionProperty))
                this.DocDateCollection.IsReadOnly = IsReadOnly && !CreateTime.Date.Equals(DateTimeSupport.CESTToday);
        }

        /// <summary>
        /// Errors for VATDate come from DocDateCollection instead of this object; every other
        /// property uses the base lookup.
        /// </summary>
        protected override IEnumerable GetErrors(string propertyName)
        {
            IEnumerable res;
            if (propertyName == "VATDate")
                res = DocDateCollection.GetErrors(propertyName);
            else
                res = base.GetErrors(propertyName);
            return res;
        }

        /// <summary>
        /// A change to SuppressIsCurrentOwnerBranch recomputes the read-only state, because the
        /// owner-branch check feeds ResolveIsReadOnly.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SuppressIsCurrentOwnerBranchProperty.Name)
                ResolveIsReadOnly();
        }

        /// <summary>
        /// Collects the customer data through ref arguments and computes the type. The new type is
        /// written only if it changed and the property is writable, and then the tax rule and tax
        /// rate are reloaded. Example: seller SK, customer CZ and a customer VAT number give
        /// IntraCommunity.
        /// </summary>
        protected void ResetIDTaxBizType()
        {
            int idCustomerCountry = Int32.MinValue;
            String customerNumID = String.Empty, customerNumTax = String.Empty, customerNumVAT = String.Empty;
            Boolean isCustomerVATNumValid = false;
            GetCustomerData(ref idCustomerCountry, ref customerNumID, ref customerNumTax, ref isCustomerVATNumValid, ref customerNumVAT);

            int idTaxBizType = (int)ETaxBizType.Domestic;
            // A foreign sale counts as intra-community only when the customer has a VAT number.
            // Without one it becomes ForeignOSS only in OSS mode, otherwise it stays
            // Domestic. A missing seller or customer country, shown by Int32.MinValue, always
            // gives Domestic.
            if (IDCountry != Int32.MinValue && idCustomerCountry != Int32.MinValue && IDCountry != idCustomerCountry)
                if (!String.IsNullOrEmpty(customerNumVAT))
                    idTaxBizType = (int)ETaxBizType.IntraCommunity;
                else if (OSSMode)
                    idTaxBizType = (int)ETaxBizType.ForeignOSS;

            // When the type is unchanged or not writable, the tax rule and rate keep their current
            // values. OSSMode above was read before ResetIDTaxRule reloads it.
            if (idTaxBizType != IDTaxBizType && CanWriteProperty(nameof(IDTaxBizType)))
            {
                this.IDTaxBizType = idTaxBizType;
                ResetIDTaxRule();
                ResetIDCurrencyRateTax();
            }
        }

        /// <summary>
        /// Follows the same path with awaited reloads, but it only chooses between IntraCommunity
        /// and Domestic, and ResetIDTaxRuleAsync does not reload OSSMode.
        /// </summary>
        protected async Task ResetIDTaxBizTypeAsync()
        {
            int idCustomerCountry = Int32.MinValue;
            String customerNumID = String.Empty, customerNumTax = String.Empty, customerNumVAT = String.Empty;
            Boolean isCustomerVATNumValid = false;
            GetCustomerData(ref idCustomerCountry, ref customerNumID, ref customerNumTax, ref isCustomerVATNumValid, ref customerNumVAT);

            int idTaxBizType = (int)ETaxBizType.Domestic;
            if (IDCountry != Int32.MinValue && idCustomerCountry != Int32.MinValue && IDCountry != idCustomerCountry)
                if (!String.IsNullOrEmpty(customerNumVAT))
                    idTaxBizType = (int)ETaxBizType.IntraCommunity;

            if (idTaxBizType != IDTaxBizType && CanWriteProperty(nameof(IDTaxBizType)))
            {
                this.IDTaxBizType = idTaxBizType;
                await ResetIDTaxRuleAsync();
                await ResetIDCurrencyRateTaxAsync();
            }
        }

        /// <summary>
        /// One TaxRuleIDSelect, keyed by company, business type, VAT date and partner, supplies the
        /// rule, the tax currency and the OSS mode together.
        /// </summary>
        protected void ResetIDTaxRule()
        {
            TaxRuleIDSelect TaxRuleIDSelect = TaxRuleIDSelect.Execute(IDOwnerCompany, IDTaxBizType, VATDate, IDContactPartner);
            LoadProperty(IDTaxRuleProperty, TaxRuleIDSelect.IDTaxRule);
            LoadProperty(IDCurrencyTaxProperty, TaxRuleIDSelect.IDCurrencyTax);
            LoadProperty(OSSModeProperty, TaxRuleIDSelect.OSSMode);
        }

        protected async Task ResetIDTaxRuleAsync()
        {
            TaxRuleIDSelect TaxRuleIDSelect = await TaxRuleIDSelect.ExecuteAsync(IDOwnerCompany, IDTaxBizType, VATDate, IDContactPartner);
            LoadProperty(IDTaxRuleProperty, TaxRuleIDSelect.IDTaxRule);
            LoadProperty(IDCurrencyTaxProperty, TaxRuleIDSelect.IDCurrencyTax);
        }

        /// <summary>
        /// Must run after the tax currency is set, because it compares IDCurrencyTax with the
        /// condition's currency. If the two differ, CurrencyRateCalc supplies the rate and
        /// quantity, and any reported issue throws an AvalancheException instead of keeping the old
        /// rate.
        /// </summary>
        public void ResetIDCurrencyRateTax()
        {
            if (IDCurrencyTax != DocBizCond.IDCurrency)
            {
                CurrencyRateCalc cc = CurrencyRateCalc.Execute(30, DocBizCond.IDCurrency, IDCurrencyTax, VATDate);
                if (cc.Issues == VELVITO.Library.Common.Issues.None)
                {
                    LoadProperty(IDCurrencyRateTaxProperty, cc.IDCurrencyRate);
                    LoadProperty(CurrencyRateTaxRateProperty, cc.Rate);
                    // The quantity comes back as a non-decimal value and is cast before it is
                    // stored.
                    LoadProperty(CurrencyRateTaxQuantityProperty, (decimal)cc.Quantity);
                }
                else
                    throw new AvalancheException(VECTON.Library.Properties.Resources.DocBiz_IDCurrencyRateTaxNotFound, ExceptionReportMode.Log);
            }
            else
            {
                // Equal currencies need no conversion: no rate record (Int32.MinValue), with rate
                // 1 and quantity 1.
                LoadProperty(IDCurrencyRateTaxProperty, Int32.MinValue);
                LoadProperty(CurrencyRateTaxRateProperty, Decimal.One);
                LoadProperty(CurrencyRateTaxQuantityProperty, Decimal.One);
            }
        }

        /// <summary>
        /// Async version of ResetIDCurrencyRateTax with the same three outcomes: rate loaded,
        /// identity rate, or exception.
        /// </summary>
        public async Task ResetIDCurrencyRateTaxAsync()
        {
            if (IDCurrencyTax != DocBizCond.IDCurrency)
            {
                CurrencyRateCalc cc = await CurrencyRateCalc.ExecuteAsync(30, DocBizCond.IDCurrency, IDCurrencyTax, VATDate);
                if (cc.Issues == VELVITO.Library.Common.Issues.None)
                {
                    LoadProperty(IDCurrencyRateTaxProperty, cc.IDCurrencyRate);
                    LoadProperty(CurrencyRateTaxRateProperty, cc.Rate);
                    LoadProperty(CurrencyRateTaxQuantityProperty, (decimal)cc.Quantity);
                }
                else
                    throw new AvalancheException(VECTON.Library.Properties.Resources.DocBiz_IDCurrencyRateTaxNotFound, ExceptionReportMode.Log);
            }
            else
            {
                LoadProperty(IDCurrencyRateTaxProperty, Int32.MinValue);
                LoadProperty(CurrencyRateTaxRateProperty, Decimal.One);
                LoadProperty(CurrencyRateTaxQuantityProperty, Decimal.One);
            }
        }

        /// <summary>
        /// Raises change notifications for each total derived from debt-payment flows so bound
        /// views read them again; it computes nothing itself.
        /// </summary>
        public void OnFlowForDebtPaymentChanged()
        {
            OnPropertyChanged(nameof(FlowForDebtPriceTotal));
            OnPropertyChanged(nameof(FlowForAdvancePriceTotal));
            OnPropertyChanged(nameof(FlowForAdvanceCancelPriceTotal));
            OnPropertyChanged(nameof(FlowForAdvanceBlockPriceTotal));
            OnPropertyChanged(nameof(FlowForAdvanceApplyPriceTotal));
            OnPropertyChanged(nameof(FlowForAdvanceApplyPriceTotalInclVAT));
            OnPropertyChanged(nameof(FlowForAdvanceApplyPriceTotalExclVAT));
            OnPropertyChanged(nameof(FlowForPaymentPriceTotal));
            OnPropertyChanged(nameof(PaymentLeftPriceTotal));
            OnPropertyChanged(nameof(PaymentReturnPriceTotal));
        }

        /// <summary>
        /// Notifies bound views that the flow totals and staff-discount values may have changed
        /// after a recalculation; no values are computed here.
        /// </summary>
        public void OnBizDocRecalc()
        {
            OnPropertyChanged(nameof(FlowPriceTotalInclVAT));
            OnPropertyChanged(nameof(FlowPriceTotalExclVAT));
            OnPropertyChanged(nameof(FlowForAdvanceCancelPriceTotalInclVAT));
            OnPropertyChanged(nameof(FlowForAdvanceCancelPriceTotalExclVAT));
            OnPropertyChanged(nameof(FlowForAdvanceBlockPriceTotalInclVAT));
            OnPropertyChanged(nameof(FlowForAdvanceBlockPriceTotalExclVAT));
            OnPropertyChanged(nameof(FlowForAdvanceApplyPriceTotalInclVAT));
            OnPropertyChanged(nameof(FlowForAdvanceApplyPriceTotalExclVAT));
            OnPropertyChanged(nameof(DiscountPriceTotalInclVATSTAFF));
            OnPropertyChanged(nameof(DiscountPriceTotalExclVATSTAFF));
            OnPropertyChanged(nameof(DiscountPriceTotalSTAFFRate));
            OnPropertyChanged(nameof(DiscountPriceTotalSTAFFNote));
            OnPropertyChanged(nameof(DiscountPriceTotalSTAFFIDDiscountReasonType));
        }

        /// <summary>
        /// Empty hook; subclasses override it to react to a change of payment type.
        /// </summary>
        public virtual void OnIDPaymentTypeChanged()
        {

        }

        /// <summary>
        /// Defaults to true; subclasses may switch VAT calculation off.
        /// </summary>
        public virtual bool CalcVAT { get { return true; } }

        /// <summary>
        /// Skips the refresh when the conditions are not loaded, so a call never forces them to
        /// load.
        /// </summary>
        public void CreditStateRefresh()
        {
            if (FieldManager.FieldHasValue(DocBizCondProperty))
                this.DocBizCond.CreditStateRefresh();
        }

        public virtual bool DiscountStaffReasonTypeRequired { get { return false; } }
        public virtual bool ValidatePriceMoneyMax { get { return false; } }
        public virtual bool ValidateCashPayment { get { return false; } }
        public virtual bool ValidateFiscalSINoLoan { get { return false; } }

        /// <summary>
        /// Zeroes the payment and advance flows in descending IDObjectType order, then zeroes the
        /// main flows, before the base delete runs.
        /// </summary>
        public override void DeleteDoc()
        {
            if (!this.CanDeleteDoc())
                throw new InvalidOperationException("Cannot delete document.");

            if (HasFlowForDebtPaymentCollection)
                foreach (FlowForDebtPayment p in FlowForDebtPaymentCollection.Where(p => p.IDObjectType == (int)EFlowObjectType.DocPayment ||
                    p.IDObjectType == (int)EFlowObjectType.DocAdvanceApply || p.IDObjectType == (int)EFlowObjectType.DocAdvanceCancel).OrderByDescending(p => p.IDObjectType))
                {
                    // Read-only is lifted only around the Price write and restored right after it.
                    p.SuppressReadOnly = true;
                    p.Price = Decimal.Zero;
                    p.SuppressReadOnly = false;
                }

            // The collection is made writable first so that its main flows can be changed.
            FlowCollection.IsReadOnly = false;

            foreach (C f in from p in FlowCollection where p.IsMainFlow select p)
            {
                f.IsReadOnly = false;
                // The delete flag is set before Amount is zeroed, so it is already on when the
                // amount changes. Flows that are not main flows are left as they are.
                f.IsFlowDeleteInProgress = true;
                f.Amount = Decimal.Zero;
            }

            base.DeleteDoc();
        }

        #endregion //Business Rules

        #region Tax Record

        /// <summary>
        /// True while either tax record, EET or fiscal, is still due.
        /// </summary>
        public bool TaxRecordsNeeded { get { return EETNeeded || FiscalNeeded; } }

        /// <summary>
        /// Throws InvalidOperationException before any work if CanClose fails or the document has
        /// unsaved changes.
        /// </summary>
        public async Task CloseAsync()
        {
            if (!CanClose())
                throw new InvalidOperationException("Cannot close document.");

            if (this.IsDirty)
                throw new InvalidOperationException("Cannot close unsaved document.");

            Exception deferredError = null;
            EnsurePaymentFlowLoaded();

            // The fiscal step runs before CloseCore, so an exception from it stops the close.
            await TaxRecordsFiscalCreateCore();

            await CloseCore(null);
            // The tax-record step runs only after CloseCore has finished, so a failure in it
            // cannot undo the close. Its exception is held in deferredError and rethrown only after
            // AfterClose, so flows still move from Opened to Ready and the caller still sees the
            // error.
            try
            {
                await TaxRecordsEETCreateCore();
            }
            catch (Exception exw)
            {
                deferredError = exw;
            }

            AfterClose();

            if (deferredError != null)
                throw deferredError;
        }

        /// <summary>
        /// Unlike CloseAsync, an exception from the EET step here is not deferred; it reaches the
        /// caller straight after the base close.
        /// </summary>
        public override async Task Close(ParameterMap additionalParameters = null)
        {
            EnsurePaymentFlowLoaded();

            await TaxRecordsFiscalCreateCore();
            await base.Close(additionalParameters);
            await TaxRecordsEETCreateCore();
        }

        private async Task TaxRecordsEETCreateCore()
        {
            if (EETNeeded)
                throw new NotImplementedException();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Stores the EET identifiers and the closed time directly. Once a BKP is stored, EETNeeded
        /// turns false.
        /// </summary>
        internal void LoadEET(string bkp, string fik, string pkp, DateTime closedTime)
        {
            LoadProperty(EETPKPProperty, pkp);
            LoadProperty(EETBKPProperty, bkp);
            LoadProperty(EETFIKProperty, fik);
            LoadProperty(ClosedTimeProperty, closedTime);
        }

        private async Task TaxRecordsFiscalCreateCore()
        {
            if (FiscalNeeded)
                throw new NotImplementedException();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Only for closed documents; it runs the same fiscal-then-EET order as closing.
        /// </summary>
        public async Task TaxRecordsCreateAsync()
        {
            if (!IsClosed)
                throw new InvalidOperationException("Cannot create tax records for unclosed document.");

            await TaxRecordsFiscalCreateCore();
            await TaxRecordsEETCreateCore();
        }

        /// <summary>
        /// Runs the query for the first payment flow over the debt-payment collection and discards
        /// the result; only the access to the collection matters. A null collection skips it.
        /// </summary>
        private void EnsurePaymentFlowLoaded()
        {
            if (FlowForDebtPaymentCollection != null)
                _ = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)EFlowObjectType.FlowForPayment).FirstOrDefault() as FlowForPayment;
        }

        public DateTime ClosedTime { get { return ReadProperty(ClosedTimeProperty); } }
        public string EETFIK { get { return ReadProperty(EETFIKProperty); } }
        public string EETBKP { get { return ReadProperty(EETBKPProperty); } }
        public string EETPKP { get { return ReadProperty(EETPKPProperty); } }
        public string EETHostName { get { return ReadProperty(EETHostNameProperty); } }
        public string EETBranchCode { get { return ReadProperty(EETBranchCodeProperty); } }
        /// <summary>
        /// FIK wins when it is present; otherwise PKP is shown, even if it is empty, giving just
        /// "PKP: ".
        /// </summary>
        public string EETFIKOrPKP { get { return !String.IsNullOrEmpty(EETFIK) ? "FIK: " + EETFIK : "PKP: " + EETPKP; } }

        public virtual bool EETCheck { get { return false; } }

        /// <summary>
        /// True when some payment flow has EET account-type payments with a non-zero sum. Prices of
        /// -1 and NoDisclose payments are left out. Example: qualifying payments of 30 and -30 sum
        /// to zero, so that flow does not count.
        /// </summary>
        public bool EETCheckDefault
        {
            get
            {
                return HasFlowForDebtPaymentCollection && PaymentFlowForDebtPaymentCollection.FirstOrDefault(f =>
                    f.IDObjectType == (int)EFlowObjectType.FlowForPayment && !f.FlowPaymentCollection.Where(p => EETPaymentAccountTypes.Contains(p.IDAccountType) &&
                        !p.Price.Equals(decimal.MinusOne) && !p.NoDisclose).Select(p => p.Price).DefaultIfEmpty(decimal.Zero).Sum().Equals(decimal.Zero)) != null;
            }
        }

        /// <summary>
        /// EET is due only for CZ documents with EETCheck on and no BKP stored yet.
        /// </summary>
        private bool EETNeeded { get { return IDCountry == (int)ECountry.CZ && EETCheck && String.IsNullOrEmpty(ReadProperty(EETBKPProperty)); } }

        public string FiscalNumber { get { return ReadProperty(FiscalNumberProperty); } }

        public int FiscalIDCountry
        {
            get { return IDCountry; }
        }

        public int FiscalIDObjectType
        {
            get { return IDDocType; }
        }

        public virtual bool FiscalCheck { get { return false; } }

        /// <summary>
        /// Same test as EETCheckDefault, but over the fiscal payment account types.
        /// </summary>
        public bool FiscalCheckDefault
        {
            get
            {
                return HasFlowForDebtPaymentCollection && PaymentFlowForDebtPaymentCollection.FirstOrDefault(f =>
                    f.IDObjectType == (int)EFlowObjectType.FlowForPayment && !f.FlowPaymentCollection.Where(p => FiscalPaymentAccountTypes.Contains(p.IDAccountType) &&
                        !p.Price.Equals(decimal.MinusOne) && !p.NoDisclose).Select(p => p.Price).DefaultIfEmpty(decimal.Zero).Sum().Equals(decimal.Zero)) != null;
            }
        }

        /// <summary>
        /// A fiscal record is due only for SK documents with FiscalCheck on and no fiscal number
        /// stored yet.
        /// </summary>
        public bool FiscalNeeded { get { return IDCountry == (int)ECountry.SK && FiscalCheck && String.IsNullOrEmpty(ReadProperty(FiscalNumberProperty)); } }

        /// <summary>
        /// Returns an empty body by default; subclasses supply the real body.
        /// </summary>
        public virtual string FiscalDocumentBodyGet(int idFiscalDocumentType, string printTemplateCode)
        {
            return String.Empty;
        }

        protected virtual int FiscalDocumentTypeID { get { return Int32.MinValue; } }

        #endregion //TaxRecord

        #region Logging

        public virtual void LoggingObject(LoggingObjectData data)
        {
            data.DefaultImplementation();
        }

        /// <summary>
        /// After the default logging, writes one line per flow into this document's DOCFLOW.ITEM
        /// value. An existing entry is updated instead of a second one being added. Nothing is
        /// written when logging is off or the flows are unloaded or empty.
        /// </summary>
        public virtual void LogObject(LogObjectData data)
        {
            data.DefaultImplementation();
            if (LogType != LogType.None && FieldManager.FieldHasValue(FlowCollectionProperty) && this.FlowCollection.Count > 0)
            {
                // A list price of -1 is logged as zero.
                String val = String.Join(Environment.NewLine, this.FlowCollection.Select(f => String.Format(VECTON.Library.Properties.Resources.DocBizFlow_Log, f.RowNumber, f.ItemName, f.Amount, f.IDState,
                    f.PriceUnitExclVAT, f.PriceUnitInclVAT, f.PriceUnitListPrice != Decimal.MinusOne ? f.PriceUnitListPrice : Decimal.Zero,
                    f.DiscountListPriceRate, f.PriceTotalExclVAT, f.PriceTotalInclVAT)));
                ObjectPropertyValueQueue val1 = data.ValueQueue.FirstOrDefault(v => v.IDObject == IDDoc && v.ObjectPropertyCode == "DOCFLOW.ITEM");
                if (val1 == null)
                    val1 = data.ValueQueue.AddNew(IDDoc, "DOCFLOW.ITEM", val, false);
                else
                    val1.Value = val;
            }
        }

        #endregion

        /// <summary>
        /// Adds the cancel-reason, cancel-note, reverse-charge and VAT-number rules on top of the
        /// base rules, and links the note property to the cancel reason type property.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            ValidationRules.AddRule(ValidateIDDocCancelReasonType, IDDocCancelReasonTypeProperty);

            ValidationRules.AddRule(ValidateDocCancelReasonNote, DocCancelReasonNoteProperty);
            ValidationRules.AddDependentProperty(IDDocCancelReasonTypeProperty, DocCancelReasonNoteProperty, false);
            ValidationRules.AddRule(ValidateVATReverseCharge, IsVATReverseChargeErrorInfoProperty);
            ValidationRules.AddRule(ValidateVATNumCheck, IsVATNumCheckErrorInfoProperty);
        }

        private static RuleResult ValidateIDDocCancelReasonType(object target, RuleArgs e)
        {
            Boolean result = true;
            return result;
        }
    }
}
