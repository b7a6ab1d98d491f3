/*
 * Defines the business document contract on top of the editing, base document and flow contracts.
 * It exposes partner, ordering, currency and VAT settings, price totals with and without VAT and
 * with rounding, four kinds of document discount, payment and debt flow collections, and tax
 * records. Besides data it declares row numbering, a currency rate reset in synchronous and
 * asynchronous forms, change hooks, validation switches and recalculation.
 */
#nullable disable
namespace VELVITO.Library.Doc
{
    using System;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using AvalancheX;
    using AvalancheX.Library;
    using VELVITO.Library.Contact;
    using VELVITO.Library.Core;

    /// <summary>
    /// Callers holding an IDocBiz can use the editing, base document and flow members without
    /// casting.
    /// </summary>
    public interface IDocBiz : IDocEdit, IDoc, IDocFlow
    {
        int IDContactPartner { get; }

        int IDOrderingType { get; }

        int IDUnitRole { get; }

        /// <summary>
        /// Způsob výpočtu cizoměnového kurzu.
        /// </summary>
        int IDCurrencyComputeRole { get; }

        int IDPriceListValueRole { get; }

        DateTime VATDate { get; }

        // Daňové pravidlo
        int IDTaxRule { get; set; }

        // Vypočítat DPH
        bool CalcVAT { get; }

        // Druh výpočtu DPH
        int IDVATCalcType { get; }

        // Měna DPH
        int IDCurrencyTax { get; }

        // Kurz Měny DPH
        decimal CurrencyRateTaxRate { get; }

        // Množství Měny DPH
        decimal CurrencyRateTaxQuantity { get; }

        // Měna
        int IDCurrency { get; }

        // Stát
        int IDCountry { get; }

        // Způsob Platby
        int IDPayType { get; }

        decimal PaymentLeftPriceTotal { get; }

        // Celková Cena
        decimal PriceTotalInclVAT { get; set; }

        /// <summary>
        /// Totals come in pairs with and without VAT, each with a rounded variant, and all four can
        /// be set.
        /// </summary>
        decimal PriceTotalExclVAT { get; set; }

        decimal PriceTotalRoundInclVAT { get; set; }

        decimal PriceTotalRoundExclVAT { get; set; }

        /// <summary>
        /// Each discount kind (STAFF, ADDCOSTS, PARTNER, PAYMENT) has read-only amounts with and
        /// without VAT and a rate, plus settable Internal counterparts; only the staff discount
        /// also carries a note and a reason type.
        /// </summary>
        decimal DiscountPriceTotalInclVATSTAFF { get; }

        decimal DiscountPriceTotalExclVATSTAFF { get; }

        // Celková Sleva Zaměstnanec
        decimal DiscountPriceTotalSTAFFRate { get; }

        decimal DiscountPriceTotalSTAFFRateInternal { get; set; }

        decimal DiscountPriceTotalInclVATSTAFFInternal { get; set; }

        decimal DiscountPriceTotalExclVATSTAFFInternal { get; set; }

        string DiscountPriceTotalSTAFFNoteInternal { get; set; }

        /// <summary>
        /// DiscountStaffReasonTypeRequired, further down, reports whether this reason type is
        /// required.
        /// </summary>
        int DiscountPriceTotalSTAFFIDDiscountReasonTypeInternal { get; set; }

        decimal DiscountPriceTotalInclVATADDCOSTS { get; }

        decimal DiscountPriceTotalExclVATADDCOSTS { get; }

        decimal DiscountPriceTotalADDCOSTSRate { get; }

        decimal DiscountPriceTotalADDCOSTSRateInternal { get; set; }

        decimal DiscountPriceTotalInclVATADDCOSTSInternal { get; set; }

        decimal DiscountPriceTotalExclVATADDCOSTSInternal { get; set; }

        decimal DiscountPriceTotalInclVATPARTNER { get; }

        decimal DiscountPriceTotalExclVATPARTNER { get; }

        decimal DiscountPriceTotalPARTNERRate { get; }

        decimal DiscountPriceTotalPARTNERRateInternal { get; set; }

        decimal DiscountPriceTotalInclVATPARTNERInternal { get; set; }

        decimal DiscountPriceTotalExclVATPARTNERInternal { get; set; }

        decimal DiscountPriceTotalInclVATPAYMENT { get; }

        decimal DiscountPriceTotalExclVATPAYMENT { get; }

        decimal DiscountPriceTotalPAYMENTRate { get; }

        decimal DiscountPriceTotalPAYMENTRateInternal { get; set; }

        decimal DiscountPriceTotalInclVATPAYMENTInternal { get; set; }

        decimal DiscountPriceTotalExclVATPAYMENTInternal { get; set; }

        decimal PriceTotalForPayment { get; }

        /// <summary>
        /// These flags and the added price total describe the debt payment flows listed in the
        /// collections below.
        /// </summary>
        bool HasFlowForDebtPaymentCollection { get; }

        bool HasAnyDocDiscountPriceShareFlow { get; }

        decimal FlowForPaymentAddPriceTotal { get; }

        bool HandleGifts { get; }

        int[] IDItemTypeTable { get; }

        /// <summary>
        /// Poskytuje nové číslo řádku.
        /// </summary>
        int GetNewRowNumber();

        /// <summary>
        /// Nastavit kurz Měny DPH podle data vyuctování a Země DPH
        /// </summary>
        void ResetIDCurrencyRateTax();

        /// <summary>
        /// Nastavit Kurz Měny DPH podle data vyuctování a země DPH asynchronně
        /// </summary>
        Task ResetIDCurrencyRateTaxAsync();

        /// <summary>
        /// Hooks for the implementer to react when debt payment flows or the payment type change.
        /// </summary>
        void OnFlowForDebtPaymentChanged();

        /// <summary>
        /// Volat ve Validate - Nejprve nasavit ReadOnly. Pak případné další Ready bez Cond
        /// </summary>
        void ResolveDocBizCondReadOnly();

        void OnIDPaymentTypeChanged();

        bool DiscountStaffReasonTypeRequired { get; }

        /// <summary>
        /// Validovat Cenu do maximálního limitu?
        /// </summary>
        bool ValidatePriceMoneyMax { get; }

        /// <summary>
        /// Validovat Úplnou Platbu - Kontrolovat Výplatní místa?
        /// </summary>
        bool ValidateCashPayment { get; }

        /// <summary>
        /// Validate FiscalSI No Loan
        /// </summary>
        bool ValidateFiscalSINoLoan { get; }

        // Přenesení daňové povinnosti
        void ValidateVATReverseCharge();

        /// <summary>
        /// Each of the two validations here has a CanValidate flag next to it.
        /// </summary>
        bool CanValidateVATReverseCharge { get; }

        /// <summary>
        /// customerChanged defaults to false; callers pass true when the check follows a change of
        /// customer.
        /// </summary>
        void ValidateVATNumCheck(bool customerChanged = false);

        bool CanValidateVATNumCheck { get; }

        /// <summary>
        /// Recalculation has a read-only SuppressBizDocRecalc flag on the same contract.
        /// </summary>
        void OnBizDocRecalc();

        void CreditStateRefresh();

        DocPriceCollection DocPriceCollection { get; }

        DocVATCollection DocVATCollection { get; }

        DocBizCond DocBizCond { get; }

        /// <summary>
        /// Four flow collections: a general one plus separate debt, payment and additional payment
        /// collections.
        /// </summary>
        FlowForDebtPaymentCollection FlowForDebtPaymentCollection { get; }

        FlowForDebtPaymentCollection DebtFlowForDebtPaymentCollection { get; }

        FlowForDebtPaymentCollection PaymentFlowForDebtPaymentCollection { get; }

        FlowForDebtPaymentCollection PaymentAddFlowForDebtPaymentCollection { get; }

        bool TaxRecordsNeeded { get; }

        /// <summary>
        /// Creating tax records exists only in an asynchronous form, unlike the currency rate
        /// reset, which has both forms.
        /// </summary>
        Task TaxRecordsCreateAsync();

        bool IsIBODCardIDEnabled { get; }

        /// <summary>
        /// The card ID can be set, while whether it is enabled is read-only.
        /// </summary>
        string IBODCardID { get; set; }

        bool IsAmountRestStoreEnabled { get; }

        bool SuppressBizDocRecalc { get; }
    }
}
