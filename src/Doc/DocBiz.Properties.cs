using Common = AvalancheX.Common;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Business.FieldManager;
using AvalancheX.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// BO - zpracování dokladu
    /// </summary>
    public abstract partial class DocBiz<T, C, B> : DocEdit, IDocBiz, IDocEdit, IDoc, IDocFlow, ILogChangeCustomizer
        where T : FlowItemCollection<T, C>
        where C : FlowItem<C>
        where B : DocBizCond
    {
        #region Data



        #endregion

        #region Properties

        

        #region DiscountPriceTotalInclVATPAYMENT

        /// <summary>.
        /// Cena celkem za položky faktury vč. DPH (platební)
        /// </summary>
        public decimal DiscountPriceTotalInclVATPAYMENT
        {
            // Reads and writes go through the Internal property, which holds the storage and
            // notification logic.
            get
            {
                return DiscountPriceTotalInclVATPAYMENTInternal;
            }
            set
            {
                // Write access is checked before the value is passed on, so a denied write never
                // reaches the price collection.
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name);
                DiscountPriceTotalInclVATPAYMENTInternal = value;
            }
        }

        /// <summary>.
        /// Cena celkem za položky faktury vč. DPH (platební)
        /// </summary>
        public decimal DiscountPriceTotalInclVATPAYMENTInternal
        {
            get
            {
                var amount = 0m;

                if (DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                {
                    amount = DocPriceCollection["DiscountPriceTotalPAYMENT"].ValueInclVAT;
                }
                return amount;
            }
            set
            {
                if (DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                {
                    if (DocPriceCollection["DiscountPriceTotalPAYMENT"].ValueInclVAT != value)
                    {
                        DocPriceCollection["DiscountPriceTotalPAYMENT"].ValueInclVAT = value;
                        OnPropertyChanged("DiscountPriceTotalInclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalPAYMENTRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        // The summed rate and summed total are derived from this entry, so their
                        // change notices are raised with it.
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
                else
                {
                    // A missing entry is created only for a real value; decimal.MinValue (no
                    // value) and 0 never create an entry, so clearing an absent discount leaves
                    // the collection untouched.
                    if (value != decimal.MinValue && value != 0)
                    {
                        // The entry is created with only the incl. VAT side set; the excl. VAT
                        // side is passed as decimal.MinValue.
                        DocPriceCollection.AddNew("DiscountPriceTotalPAYMENT",
                                                                          value,
                                                                          decimal.MinValue);
                        OnPropertyChanged("DiscountPriceTotalInclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalPAYMENTRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        #endregion

        #region DiscountPriceTotalExclVATPAYMENT

        /// <summary>.
        /// Cena celkem za položky faktury bez DPH (platební)
        /// </summary>
        public decimal DiscountPriceTotalExclVATPAYMENT
        {
            get
            {
                return DiscountPriceTotalExclVATPAYMENTInternal;
            }
            set
            {
                DiscountPriceTotalExclVATPAYMENTInternal = value;
            }
        }

        /// <summary>.
        /// Cena celkem za položky faktury bez DPH (platební)
        /// </summary>
        public decimal DiscountPriceTotalExclVATPAYMENTInternal
        {
            get
            {
                var amount = 0m;

                if (DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                {
                    amount = DocPriceCollection["DiscountPriceTotalPAYMENT"].ValueExclVAT;
                }
                return amount;
            }
            set
            {
                if (DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                {
                    if (DocPriceCollection["DiscountPriceTotalPAYMENT"].ValueExclVAT != value)
                    {
                        DocPriceCollection["DiscountPriceTotalPAYMENT"].ValueExclVAT = value;
                        // The change notice names the public property, so listeners bound to the
                        // public name are updated.
                        OnPropertyChanged("DiscountPriceTotalExclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalPAYMENTRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
                else
                {
                    // As on the incl. VAT side, decimal.MinValue and 0 do not create a new entry.
                    if (value != decimal.MinValue && value != 0)
                    {
                        // The entry is created with only the excl. VAT side set; the incl. VAT
                        // side is passed as decimal.MinValue.
                        DocPriceCollection.AddNew("DiscountPriceTotalPAYMENT",
                                                                          decimal.MinValue,
                                                                          value);
                        OnPropertyChanged("DiscountPriceTotalExclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalPAYMENTRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        #endregion

        #region DiscountPriceTotalSUMPrint

        /// <summary>.
        /// Text pro obcod.přirážku/slevu (součet za všechny režimy a úhradu PU)
        /// </summary>
        public string DiscountPriceTotalSUMPrint
        {
            get
            {
                // The summed rate is read once into a local because each read adds three rates
                // again.
                var discountPriceTotalSUMRate = DiscountPriceTotalSUMRate;
                if (discountPriceTotalSUMRate > 0 && FieldManager.FieldHasValue(FlowCollectionProperty))
                {
                    // total incl. VAT
                    var discountPriceTotalInclVATSUM = DiscountPriceTotalInclVATSUM;
                    // A zero or negative total yields an empty string even when the rate is
                    // positive.
                    if (discountPriceTotalInclVATSUM > 0)
                    {
                        return string.Format(BRATEREX.Library.Properties.Resources.DocBiz_DiscountPriceTotalPAYMENTPrint,
                            discountPriceTotalSUMRate,
                            discountPriceTotalInclVATSUM,
                            CurrencyCode);
                    }
                }

                return string.Empty;
            }
        }

        #endregion

        #region DiscountPriceTotalSUMRate

        /// <summary>.
        /// Sleva celkem v % (součet za všechny režimy a úhradu PU)
        /// </summary>
        public decimal DiscountPriceTotalSUMRate
        {
            get
            {
                // Celkem je dynamicky dopočítávaný
                return DiscountPriceTotalSTAFFRateInternal +
                               DiscountPriceTotalPARTNERRateInternal +
                               DiscountPriceTotalPAYMENTRateInternal;
            }
        }

        #endregion

        #region DiscountPriceTotalInclVATSUM

        /// <summary>.
        /// Cena celkem za položky faktury vč. DPH (součet za všechny režimy a úhradu PU)
        /// </summary>
        public decimal DiscountPriceTotalInclVATSUM
        {
            get
            {
                // je to dynamicky dopočítávaný údaj
                return DiscountPriceTotalInclVATSTAFFInternal + // staff
                               DiscountPriceTotalInclVATPARTNERInternal + // partner
                               DiscountPriceTotalInclVATPAYMENTInternal; // payment
            }
        }

        #endregion
        #region DiscountDismiss

        /// <summary>.
        /// Zrušení obchodní slevy
        /// </summary>
        public void DiscountDismiss()
        {
            // IDVATCalcType 10 works on amounts excl. VAT and 20 on amounts incl. VAT; the same
            // choice is made in every switch below.
            List<Tuple<C, decimal>> flowListWithSumDiscount = null;

            switch (IDVATCalcType)
            {
                case 10:
                    // Only rows with a non-zero discount are captured, and each amount is stored
                    // with its row, so later changes to the rows or header do not alter the amount
                    // that gets removed.
                    flowListWithSumDiscount = this.FlowCollection.Where(l => l.DiscountPriceTotalExclVAT != 0)
                        .Select(p => new Tuple<C, decimal>(p, p.DiscountPriceTotalExclVAT)).ToList();
                    break;
                case 20:
                    flowListWithSumDiscount =
                        this.FlowCollection.Where(l => l.DiscountPriceTotalInclVAT != 0)
                            .Select(p => new Tuple<C, decimal>(p, p.DiscountPriceTotalInclVAT)).ToList();
                    break;
            }

            // Each header discount is reset only if its price entry exists, so dismissing never
            // creates an entry.
            if (DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
            {
                switch (IDVATCalcType)
                {
                    case 10:
                        DiscountPriceTotalExclVATSTAFF = 0;
                        break;
                    case 20:
                        DiscountPriceTotalInclVATSTAFF = 0;
                        break;
                }
            }

            if (DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
            {
                switch (IDVATCalcType)
                {
                    case 10:
                        DiscountPriceTotalExclVATADDCOSTS = 0;
                        break;
                    case 20:
                        DiscountPriceTotalInclVATADDCOSTS = 0;
                        break;
                }
            }

            if (DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
            {
                switch (IDVATCalcType)
                {
                    case 10:
                        DiscountPriceTotalExclVATPARTNER = 0;
                        break;
                    case 20:
                        DiscountPriceTotalInclVATPARTNER = 0;
                        break;
                }
            }

            if (DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
            {
                switch (IDVATCalcType)
                {
                    case 10:
                        DiscountPriceTotalExclVATPAYMENT = 0;
                        break;
                    case 20:
                        DiscountPriceTotalInclVATPAYMENT = 0;
                        break;
                }
            }

            // The loop uses the amounts captured before the header discounts were zeroed.
            foreach (var flowDiscount in flowListWithSumDiscount)
            {
                var f = flowDiscount.Item1;
                var flowDiscountTotal = flowDiscount.Item2;

                switch (IDVATCalcType)
                {
                    case 10:
                        // The row's STAFF discount is zeroed only when it is set, which avoids a
                        // needless property change.
                        if (f.DiscountPriceTotalExclVATSTAFF != 0)
                        {
                            f.DiscountPriceTotalExclVATSTAFF = 0;
                        }

                        // The total row discount is spread back over the unit price. Example: unit
                        // price 100, amount 4, captured discount -40 gives 100 - (-40 / 4) = 110.
                        f.PriceUnitExclVAT = f.PriceUnitExclVAT - (flowDiscountTotal / f.Amount);
                        break;
                    case 20:
                        if (f.DiscountPriceTotalInclVATSTAFF != 0)
                        {
                            f.DiscountPriceTotalInclVATSTAFF = 0;
                        }

                        f.PriceUnitInclVAT = f.PriceUnitInclVAT - (flowDiscountTotal / f.Amount);
                        break;
                }

            }
        }

        /// <summary>
        /// True when at least one row shares the document discount and has both an amount and an
        /// excl. VAT unit price that are set (not decimal.MinValue) and non-zero.
        /// </summary>
        public bool HasAnyDocDiscountPriceShareFlow
        {
            get
            {
                return this.FlowCollection.Any(f => f.IsDocDiscountPriceShare
                        && f.Amount != decimal.MinValue && f.Amount != 0
                        && f.PriceUnitExclVAT != decimal.MinValue && f.PriceUnitExclVAT != 0);
            }
        }
        #endregion
        #region FlowPriceTotalInclVAT

        /// <summary>.
        /// Cena celkem za položky faktury včetně DPH
        /// </summary>
        public virtual decimal FlowPriceTotalInclVAT
        {
            get
            {
                // Only rows flagged IsIncludedInDocPrice add to the document total; an empty
                // collection sums to 0.
                return FlowCollection.Where(p => p.IsIncludedInDocPrice).Sum(l => l.PriceTotalInclVAT);
            }
        }

        #endregion

        #region FlowPriceTotalExclVAT

        /// <summary>.
        /// Cena celkem za položky faktury bez DPH
        /// </summary>
        public virtual decimal FlowPriceTotalExclVAT
        {
            get
            {
                return FlowCollection.Where(p => p.IsIncludedInDocPrice).Sum(l => l.PriceTotalExclVAT);
            }
        }

        #endregion

        #region FlowForAdvanceCancelPriceTotalInclVAT

        /// <summary>.
        /// Cena celkem za zálohové položky (zrušení) s DPH
        /// </summary>
        public virtual decimal FlowForAdvanceCancelPriceTotalInclVAT
        {
            // Sums rows of object type 20070 from the debt/payment collection; returns 0 when the
            // document has no such collection.
            get
            {
                var retColumnValue = 0m;
                if (HasFlowForDebtPaymentCollection)
                {
                    retColumnValue = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceCancel)
                    .Sum(f => f.PriceTotalInclVAT);
                }
                return retColumnValue;
            }
        }

        #endregion

        #region FlowForAdvanceCancelPriceTotalExclVAT

        /// <summary>.
        /// Cena celkem za zálohové položky (zrušení) bez DPH
        /// </summary>
        public virtual decimal FlowForAdvanceCancelPriceTotalExclVAT
        {
            get
            {
                var retColumnValue = 0m;
                if (HasFlowForDebtPaymentCollection)
                {
                    retColumnValue = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceCancel)
                    .Sum(f => f.PriceTotalExclVAT);
                }
                return retColumnValue;
            }
        }

        #endregion

        #region FlowForAdvanceBlockPriceTotalInclVAT

        /// <summary>.
        /// Cena celkem za zálohové položky (blokace) s DPH
        /// </summary>
        public virtual decimal FlowForAdvanceBlockPriceTotalInclVAT
        {
            // Sums rows of object type 20030; returns 0 when the document has no debt/payment
            // collection.
            get
            {
                var retColumnValue = 0m;
                if (HasFlowForDebtPaymentCollection)
                {
                    retColumnValue = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceBlock)
                    .Sum(f => f.PriceTotalInclVAT);
                }
                return retColumnValue;
            }
        }

        #endregion

        #region FlowForAdvanceBlockPriceTotalExclVAT

        /// <summary>.
        /// Cena celkem za zálohové položky (blokace) bez DPH
        /// </summary>
        public virtual decimal FlowForAdvanceBlockPriceTotalExclVAT
        {
            get
            {
                var retColumnValue = 0m;
                if (HasFlowForDebtPaymentCollection)
                {
                    retColumnValue = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceBlock)
                    .Sum(f => f.PriceTotalExclVAT);
                }
                return retColumnValue;
            }
        }

        #endregion

        #region FlowForAdvanceApplyPriceTotalInclVAT

        /// <summary>.
        /// Cena celkem za zálohové položky (aplikace) s DPH
        /// </summary>
        public virtual decimal FlowForAdvanceApplyPriceTotalInclVAT
        {
            // Sums rows of object type 20040; returns 0 when the document has no debt/payment
            // collection.
            get
            {
                var retColumnValue = 0m;
                if (HasFlowForDebtPaymentCollection)
                {
                    retColumnValue = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceApply)
                    .Sum(f => f.PriceTotalInclVAT);
                }
                return retColumnValue;
            }
        }

        #endregion

        #region FlowForAdvanceApplyPriceTotalExclVAT

        /// <summary>.
        /// Cena celkem za zálohové položky (aplikace) bez DPH
        /// </summary>
        public virtual decimal FlowForAdvanceApplyPriceTotalExclVAT
        {
            get
            {
                var retColumnValue = 0m;
                if (HasFlowForDebtPaymentCollection)
                {
                    retColumnValue = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceApply)
                    .Sum(f => f.PriceTotalExclVAT);
                }
                return retColumnValue;
            }
        }

        #endregion

        #region FlowForDebtPriceTotal

        /// <summary>.
        /// Dluh celkem DAV
        /// </summary>
        public virtual decimal FlowForDebtPriceTotal
        {
            get
            {
                decimal FlowForDebtPriceTotalRtn = 0;
                // The check uses HasFlowForDebtPaymentCollection, while the rows come from
                // DebtFlowForDebtPaymentCollection, which falls back to the main collection when
                // no separate debt collection is kept.
                if (HasFlowForDebtPaymentCollection)
                {
                    // Only object type 20050 counts as debt, summed over Price rather than the VAT
                    // prices.
                    FlowForDebtPriceTotalRtn = DebtFlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForDebt)
                    .Sum(f => f.Price);
                }
                return FlowForDebtPriceTotalRtn;
            }
        }

        #endregion

        #region FlowForAdvancePriceTotal

        /// <summary>.
        /// Záloha celkem DAV
        /// </summary>
        public decimal FlowForAdvancePriceTotal
        {
            get
            {
                decimal FlowForAdvancePriceTotalRtn = 0;
                if (HasFlowForDebtPaymentCollection)
                {
                    // Object type 20020 counts as advance, read from the same debt collection as
                    // the debt total.
                    FlowForAdvancePriceTotalRtn = DebtFlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvance)
                    .Sum(f => f.Price);
                }
                return FlowForAdvancePriceTotalRtn;
            }
        }

        #endregion

        #region FlowForAdvanceCancelPriceTotal

        /// <summary>.
        /// Zrušení Zálohy celkem DAV
        /// </summary>
        public virtual decimal FlowForAdvanceCancelPriceTotal
        {
            get
            {
                decimal FlowForAdvanceCancelPriceTotalRtn = 0;
                if (HasFlowForDebtPaymentCollection)
                {
                    // Object type 20070 rows are taken from the debt collection here, while the
                    // incl./excl. VAT cancel totals read them from the main collection.
                    FlowForAdvanceCancelPriceTotalRtn = DebtFlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceCancel)
                    .Sum(f => f.Price);
                }
                return FlowForAdvanceCancelPriceTotalRtn;
            }
        }

        #endregion

        #region FlowForAdvanceBlockPriceTotal

        /// <summary>.
        /// Cena celkem za zálohové položky (blokace) DAV
        /// </summary>
        public decimal FlowForAdvanceBlockPriceTotal
        {
            get
            {
                decimal FlowForAdvanceBlockPriceTotalRtn = 0;
                if (HasFlowForDebtPaymentCollection)
                {
                    FlowForAdvanceBlockPriceTotalRtn = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceBlock)
                    .Sum(f => f.Price);
                }
                return FlowForAdvanceBlockPriceTotalRtn;
            }
        }

        #endregion

        #region FlowForAdvanceApplyPriceTotal

        /// <summary>.
        /// Cena celkem za zálohové položky (aplikace) DAV
        /// </summary>
        public decimal FlowForAdvanceApplyPriceTotal
        {
            get
            {
                decimal FlowForAdvanceApplyPriceTotalRtn = 0;
                if (HasFlowForDebtPaymentCollection)
                {
                    FlowForAdvanceApplyPriceTotalRtn = FlowForDebtPaymentCollection.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceApply)
                    .Sum(f => f.Price);
                }
                return FlowForAdvanceApplyPriceTotalRtn;
            }
        }

        #endregion

        #region FlowForPaymentPriceTotal

        /// <summary>.
        /// Platba celkem
        /// </summary>
        public decimal FlowForPaymentPriceTotal
        {
            get
            {
                decimal FlowForPaymentPriceTotalRtn = 0;
                if (HasFlowForDebtPaymentCollection)
                {
                    // Object type 20060 rows are taken from the payment collection, which falls
                    // back to the main collection when no separate one is kept.
                    FlowForPaymentPriceTotalRtn = PaymentFlowForDebtPaymentCollection.Where(f => f.IDObjectType == 20060)
                    .Sum(f => f.Price);
                }
                // The real payment difference is always added, even when the document has no
                // debt/payment collection.
                return FlowForPaymentPriceTotalRtn + FlowForPaymentAddPriceTotal;
            }
        }

        #endregion

        #region FlowForPaymentAddPriceTotal

        /// <summary>.
        /// Reálná částka platby (součet plateb z prodeje, z nákupu / minus platby z prodeje, z nákupu (je to vlastně +/- rozdíl)
        /// </summary>
        public decimal FlowForPaymentAddPriceTotal
        {
            get
            {
                decimal FlowForPaymentAddPriceTotalRtn = 0;
                // This sum depends only on its own flag, not on HasFlowForDebtPaymentCollection.
                if (HasPaymentAddFlowForDebtPaymentCollection)
                {
                    FlowForPaymentAddPriceTotalRtn = PaymentAddFlowForDebtPaymentCollection.Where(f => f.IDObjectType == 20060)
                    .Sum(f => f.Price);
                }
                return FlowForPaymentAddPriceTotalRtn;
            }
        }

        #endregion

        #region PaymentLeftPriceTotal

        /// <summary>.
        /// Odbavení - zbývá k úhradě
        /// </summary>
        public virtual decimal PaymentLeftPriceTotal
        {
            get
            {
                // Positive means still to pay, negative means overpaid. Example: debt 1000,
                // advance 200, payments 1500 gives -300.
                return FlowForDebtPriceTotal + FlowForAdvancePriceTotal -
                               FlowForPaymentPriceTotal;
            }
        }

        #endregion

        #region PaymentLeftPriceTotalPaymentEditor

        /// <summary>.
        /// Odbavení - zbývá k úhradě - v editaci odbavení jen pokud je kladné
        /// </summary>
        public decimal PaymentLeftPriceTotalPaymentEditor
        {
            get
            {
                var paymentLeftPriceTotal = PaymentLeftPriceTotal;
                // The payment editor never shows a negative remainder; overpayment is shown by
                // PaymentReturnPriceTotal instead.
                if (paymentLeftPriceTotal <= 0)
                {
                    return 0;
                }
                else
                {
                    return paymentLeftPriceTotal;
                }
            }
        }

        #endregion

        #region PriceTotalForPayment

        /// <summary>.
        /// Platba celkem pro editaci odbavení. Pro zálohu se zde počítají všechny pod jeden doklad.
        /// </summary>
        public virtual decimal PriceTotalForPayment
        {
            get
            {
                // Payments are left out here, so this is the full amount the payment editor works
                // against.
                return FlowForDebtPriceTotal + FlowForAdvancePriceTotal;
            }
        }

        #endregion

        #region PaymentReturnPriceTotal

        /// <summary>.
        /// Odbavení - vratka pro EDDAV
        /// </summary>
        public decimal PaymentReturnPriceTotal
        {
            get
            {
                // The refund is the negated remainder when it is negative, else 0. Example:
                // remainder -300 gives a refund of 300.
                if (PaymentLeftPriceTotal >= 0)
                {
                    return 0;
                }
                else
                {
                    return -PaymentLeftPriceTotal;
                }
            }
        }

        #endregion

        #region IDDocCancelReasonType

        /// <summary>
        /// Důvod zrušení dokladu  - viz _Lib_SYSGetReasonType s parametrem SecondKey = '100100' = IDDocCancelReasonTypeDefault + DESC, DESC
        /// </summary>
        public int IDDocCancelReasonType
        {
            get { return ReadProperty(IDDocCancelReasonTypeProperty); }
            set { SetProperty(IDDocCancelReasonTypeProperty, value); }
        }

        #endregion

        #region DocCancelReasonNote

        /// <summary>
        /// Poznámka důvodu zrušení dokladu
        /// </summary>
        public string DocCancelReasonNote
        {
            get { return ReadProperty(DocCancelReasonNoteProperty); }
            set { SetProperty(DocCancelReasonNoteProperty, value); }
        }

        #endregion

        #region SuppressDocCancelReasonValidation

        /// <summary>
        /// Supresivní proměnná pro přeskočení validace důvodu zrušení dokladu (případy, kdy není však možnost vůbec zrušit - když jsou nadřízené doklady atd.)
        /// </summary>
        protected virtual bool SuppressDocCancelReasonValidation
        {
            get { return false; }
        }

        #endregion

        #region IsVATReverseChargeErrorInfo

        // jen zobrazení varování - nemusí se ukládat, protože se pokaždé vyhodnocuje podle IDB2BPartner, což je taky uloženo a poslední kroková, takže je jisto, že se uloží v pořádku txtIDB2BPartner_TextChanged, txtIDB2BPartner_TextChanged
        public bool IsVATReverseChargeErrorInfo
        {
            get
            {
                return ReadProperty(IsVATReverseChargeErrorInfoProperty);
            }
        }

        #endregion

        #region IsVATNumCheckErrorInfo

        // jen zobrazení varování - nemusí se ukládat, protože se pokaždé vyhodnocuje podle IDB2BPartner, což je taky uloženo a poslední kroková, takže je jisto, že se uloží v pořádku txtIDB2BPartner_TextChanged, txtIDB2BPartner_TextChanged
        public bool IsVATNumCheckErrorInfo
        {
            get
            {
                return ReadProperty(IsVATNumCheckErrorInfoProperty);
            }
        }

        #endregion

        #region IDCustomerB2BPartner

        /// <summary>
        /// PK adresáře (1:1 s business partner B2B)
        /// </summary>
        public string IDCustomerB2BPartner
        {
            get { return ReadProperty(IDCustomerB2BPartnerProperty); }
            set { SetProperty(IDCustomerB2BPartnerProperty, value); }
        }

        #endregion

        #region AmountTotal

        /// <summary>
        /// Celkové množství v dokladu
        /// </summary>
        public decimal AmountTotal
        {
            get
            {
                // decimal.MinValue is returned when the row collection has no value, so callers
                // can tell "no rows loaded" from a total of 0.
                var resultVal = decimal.MinValue;
                if (FieldManager.FieldHasValue(FlowCollectionProperty))
                {
                    resultVal = FlowCollection.Sum(i => i.Amount);
                }
                return resultVal;
            }
        }

        #endregion

        #region RowNumberStep

        /// <summary>
        /// Pro automatické doplňování RowNumber - krok pro získání dalšího řádku pro automatické doplňování RowNumber - tabulka dokladu (Doc) - z min. kroku při ukládání RowNumber = 1 x 10 (MinValueRowNumberDoc) se u prvního kroku, kde dochází ke změně doklad počítá krok 10, u dalších rovnou krok jedna - pomocí protected virtual int RowNumberStep { get { return 10; } } se samozřejmě dá i pro konkrétní doklady přepsat, defaultně je krok automaticky 10 - doc. u dokladů typu rekapitulačního výměru se může nastavit na 100 atd.
        /// </summary>
        protected virtual int RowNumberStep
        {
            get { return 10; }
        }

        #endregion

        #region DiscountTotal

        /// <summary>
        /// Celková přirážka/sleva v dokladu vč. DPH
        /// </summary>
        public decimal DiscountTotal
        {
            get
            {
                // decimal.MinValue marks an unloaded row collection, as in AmountTotal.
                var resultVal = decimal.MinValue;
                if (FieldManager.FieldHasValue(FlowCollectionProperty))
                {
                    resultVal = FlowCollection.Sum(i => i.DiscountPriceTotalInclVAT);
                }
                return resultVal;
            }
        }

        #endregion

        #region DiscountListPriceTotal

        /// <summary>
        /// Celková výpočtová (list) slevy položek v dokladu (v ceně za jednotku položky: Unit*(Amount minus Free amount))
        /// z listu cen a tím zajišťuje při editaci položek číselník list slevy u položek a tím pádem přesuvání limitních cen atd.
        /// </summary>
        public decimal DiscountListPriceTotal
        {
            get
            {
                var resultVal = decimal.MinValue;
                // decimal.MinValue marks an unloaded row collection, as in AmountTotal.
                if (FieldManager.FieldHasValue(FlowCollectionProperty))
                {
                    resultVal = FlowCollection.Sum(i => i.DiscountListPriceTotal);
                }
                return resultVal;
            }
        }

        #endregion

        #region GetNewRowNumber

        /// <summary>
        /// Vrátí nové RowNumber (nejvyšší RowNumber položek dokladu zvýšené o krok)
        /// </summary>
        public virtual int GetNewRowNumber()
        {
            // Both maxima start at 0, so an empty document gets RowNumberStep as its first row
            // number, 10 by default.
            var maxRowNumberFlow = 0;
            if (FlowCollection.Count != 0)
            {
                maxRowNumberFlow = FlowCollection.Max(f => f.RowNumber);
            }
            var maxRowNumberFlowZF = 0;
            // Rows of the debt/payment collection share the numbering, so a new row never reuses a
            // number taken there.
            if (HasFlowForDebtPaymentCollection && FlowForDebtPaymentCollection.Count != 0)
            {
                maxRowNumberFlowZF = FlowForDebtPaymentCollection.Max(f => f.RowNumber);
            }
            // The larger maximum plus the step is returned. Example: rows up to 30, payment rows
            // up to 50, step 10 gives 60.
            return (maxRowNumberFlow > maxRowNumberFlowZF ? maxRowNumberFlow : maxRowNumberFlowZF)
                        + RowNumberStep;
        }

        #endregion

        #region SaveFlowCollectionSeparately

        // bylo potřeba pro pokladnu (EDDAV), aby se nejprve uložila platba v hlavičce dokladu (dokladu) a až potom položky
        // (tzn. aby se v ZCB_TR vytvořilo TRreq pro součtovku a v něm se až vytvořily doklady v SALtrzby a položky)
        protected virtual bool SaveFlowCollectionSeparately
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region FlowCollection

        /// <summary>
        /// Kolekce položek faktury
        /// </summary>
        public virtual T FlowCollection
        {
            // The collection is read from the field manager; callers that may run before it is
            // loaded check FieldHasValue first.
            get { return ReadProperty(FlowCollectionProperty); }
        }

        #endregion

        #region PrintFlowCollection

        /// <summary>
        /// List položek FlowCollection - for printing only (virtual - přepsat virtuální property pro doklady např. ECOMOBJ, kde se mají tisknout v protokolech seskupené položky podle ENV (externího reportu))
        /// </summary>
        public virtual List<C> PrintFlowCollection
        {
            // implicitně kopírka kolekce FlowCollection
            get { return FlowCollection.ToList(); }
        }
        #endregion

        #endregion

        #region Refresh Properties

        #region HasFlowForDebtPaymentCollection

        /// <summary>
        /// Doklad obsahuje plnou kolekci pro položky úhrady faktury
        /// </summary>
        public virtual bool HasFlowForDebtPaymentCollection
        {
            // Derived documents override this to switch on the debt/payment totals; with false
            // every such total is 0.
            get { return false; }
        }

        #endregion

        #region FlowForDebtPaymentTypeCodes

        /// <summary>
        /// Typy položek úhrady dokladu
        /// </summary>
        public virtual string[] FlowForDebtPaymentTypeCodes
        {
            // A new empty array is returned on each read, so changing the result never affects
            // later reads.
            get { return new string[] { }; }
        }

        #endregion

        #region FlowForDebtPaymentCollection

        /// <summary>
        /// Kolekce položek úhrady dokladu
        /// </summary>
        public FlowForDebtPaymentCollection FlowForDebtPaymentCollection
        {
            get { return ReadProperty(FlowForDebtPaymentCollectionProperty); }
        }

        #endregion

        #region HasDebtFlowForDebtPaymentCollection

        /// <summary>
        /// Doklad obsahuje plnou kolekci pro položky úhrady dluhu
        /// </summary>
        public virtual bool HasDebtFlowForDebtPaymentCollection
        {
            get { return false; }
        }

        #endregion

        #region DebtFlowForDebtPaymentTypeCodes

        /// <summary>
        /// Typy položek úhrady dluhu
        /// </summary>
        public virtual string[] DebtFlowForDebtPaymentTypeCodes
        {
            get { return new string[] { }; }
        }

        #endregion

        #region DebtIDDoc

        /// <summary>
        /// IDDoc, pro které se má čítat kolekce DebtFlowForDebtPaymentCollection (override pro ZF faktura, kdy DebtIDDoc je IDDoc předchůdce)
        /// </summary>
        public virtual int DebtIDDoc
        {
            get { return IDDoc; }
        }

        #endregion

        #region DebtIDDocPredecessor

        /// <summary>
        /// IDDocPredecesssor, pro které se má čítat kolekce DebtFlowForDebtPaymentCollection (override pro ZF faktura, kdy DebtIDDocPredecessor je MinValue)
        /// </summary>
        public virtual int DebtIDDocPredecessor
        {
            // int.MinValue means no predecessor is used when the debt collection is read.
            get { return int.MinValue; }
        }

        #endregion

        #region DebtFlowForDebtPaymentCollection

        /// <summary>
        /// Kolekce položek úhrady dluhu dokladu
        /// </summary>
        public FlowForDebtPaymentCollection DebtFlowForDebtPaymentCollection
        {
            get
            {
                // Without a separate debt collection the main debt/payment collection is used, so
                // debt totals still have rows to read.
                return HasDebtFlowForDebtPaymentCollection ? ReadProperty(DebtFlowForDebtPaymentCollectionProperty)
                                                                               : ReadProperty(FlowForDebtPaymentCollectionProperty);
            }
        }

        #endregion

        #region HasPaymentFlowForDebtPaymentCollection

        /// <summary>
        /// Doklad obsahuje plnou kolekci pro položky úhrady platby
        /// </summary>
        public virtual bool HasPaymentFlowForDebtPaymentCollection
        {
            get { return false; }
        }

        #endregion

        #region PaymentFlowForDebtPaymentTypeCodes

        /// <summary>
        /// Typy položek úhrady platby
        /// </summary>
        public virtual string[] PaymentFlowForDebtPaymentTypeCodes
        {
            get { return new string[] { }; }
        }

        #endregion

        #region PaymentIDDoc

        /// <summary>
        /// IDDoc, pro které se má čítat kolekce PaymentFlowForDebtPaymentCollection (override pro ZF faktura, kdy PaymentIDDoc je IDDoc předchůdce)
        /// </summary>
        public virtual int PaymentIDDoc
        {
            get { return IDDoc; }
        }

        #endregion

        #region PaymentIDDocPredecessor

        /// <summary>
        /// IDDocPredecesssor, pro které se má čítat kolekce PaymentFlowForDebtPaymentCollection (override pro ZF faktura, kdy PaymentIDDocPredecessor je MinValue)
        /// </summary>
        public virtual int PaymentIDDocPredecessor
        {
            get { return int.MinValue; }
        }

        #endregion

        #region PaymentFlowForDebtPaymentCollection

        /// <summary>
        /// Kolekce položek úhrady platby dokladu
        /// </summary>
        public FlowForDebtPaymentCollection PaymentFlowForDebtPaymentCollection
        {
            get
            {
                // Without a separate payment collection the main debt/payment collection is used.
                return HasPaymentFlowForDebtPaymentCollection ? ReadProperty(PaymentFlowForDebtPaymentCollectionProperty)
                                                                               : ReadProperty(FlowForDebtPaymentCollectionProperty);
            }
        }

        #endregion

        #region HasPaymentAddFlowForDebtPaymentCollection

        /// <summary>
        /// Doklad obsahuje plnou kolekci pro položky úhrady (reálné) platby (override pro prodejky a vratky nákladek a tržeb)
        /// </summary>
        public virtual bool HasPaymentAddFlowForDebtPaymentCollection
        {
            get { return false; }
        }

        #endregion

        #region PaymentAddFlowForDebtPaymentTypeCodes

        /// <summary>
        /// Typy položek úhrady (reálné) platby (override pro prodejky a vratky nákladek a tržeb)
        /// </summary>
        public virtual string[] PaymentAddFlowForDebtPaymentTypeCodes
        {
            get { return new string[] { }; }
        }

        #endregion

        #region PaymentAddIDDoc

        /// <summary>
        /// IDDoc, pro které se má čítat kolekce PaymentAddFlowForDebtPaymentCollection
        /// </summary>
        public virtual int PaymentAddIDDoc
        {
            get { return IDDoc; }
        }

        #endregion

        #region PaymentAddIDDocPredecessor

        /// <summary>
        /// IDDocPredecesssor, pro které se má čítat kolekce PaymentAddFlowForDebtPaymentCollection
        /// </summary>
        public virtual int PaymentAddIDDocPredecessor
        {
            get { return int.MinValue; }
        }

        #endregion

        #region PaymentAddFlowForDebtPaymentCollection

        /// <summary>
        /// Kolekce položek úhrady (reálné) platby dokladu (prodejky a vratky nákladek a tržeb)
        /// </summary>
        public FlowForDebtPaymentCollection PaymentAddFlowForDebtPaymentCollection
        {
            get
            {
                // Unlike the debt and payment collections, this one has no fallback to the main
                // collection.
                return ReadProperty(PaymentAddFlowForDebtPaymentCollectionProperty);
            }
        }

        #endregion

        #region FlowForPayment

        /// <summary>
        /// Položka úhrady platební pro tento doklad
        /// </summary>
        public FlowForPayment FlowForPayment
        {
            get
            {
                // null, not an empty result, is returned when the document has no debt/payment
                // collection; callers must check for it.
                if (!HasFlowForDebtPaymentCollection)
                {
                    return null;
                }
                // The first row of object type 20060 is taken; if it is not a FlowForPayment the
                // result is null.
                return FlowForDebtPaymentCollection.FirstOrDefault(p => p.IDObjectType == 20060) as FlowForPayment;
            }
        }

        #endregion

        #region FlowPaymentCollection

        /// <summary>
        /// Kolekce jednotlivých odbavených dávek v odletu/příletu nebo pro pokladnu
        /// </summary>
        public FlowPaymentCollection FlowPaymentCollection
        {
            get
            {
                // Null carries through: no payment row means no payment collection.
                if (FlowForPayment == null)
                {
                    return null;
                }
                return FlowForPayment.FlowPaymentCollection;
            }
        }

        #endregion

        #region FlowPaymentPriceTotal

        /// <summary>
        /// Cena celkem za jednotlivé platby na položě platby platby
        /// FlowForPayment.PriceTotal == SUM(FlowPayment.PriceTotal) - všechny platby na FlowForPayment register + abs
        /// </summary>
        public decimal FlowPaymentPriceTotal
        {
            get
            {
                var returnVal = 0m;

                if (FlowPaymentCollection != null)
                {
                    // Payments whose PriceTotal is decimal.MinValue (no value) are skipped so they
                    // do not drag the sum down; with no collection the result is 0.
                    returnVal = FlowPaymentCollection.Where(fp => fp.PriceTotal != decimal.MinValue).Sum(fp => fp.PriceTotal);
                }

                return returnVal;
            }
        }

        #endregion

        #endregion
    }
}
