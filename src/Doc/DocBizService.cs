/*
 * Keeps the prices, VAT and discounts of a document and its items consistent whenever one value is
 * edited. Change handlers for items and their price records first recompute an item's totals. They
 * then recompute its VAT through FlowBizFlowReCalc and usually end in BizDocReCalc, which spreads
 * the document-wide discounts over the flagged items, sums totals and VAT per VAT rate, refreshes
 * the debt item and calls the document's validation hooks. IDVATCalcType picks the direction: 10
 * builds excl-VAT values first and derives incl-VAT ones, and 20 works the other way round. The
 * service keeps no state of its own and reaches the document from an item or price record through
 * TryGetParent; several handlers skip their work when no parent is found.
 */
namespace VELVITO.Library.Doc
{
    using AvalancheX.Business;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using VELVITO.Library.Common;
    using VELVITO.Library.Tax;
    using BRATEREX.Library.Properties;

    /// <summary>
    /// Has no fields: every method reads and writes only the business objects passed in or reached
    /// through their parents, so results depend on those objects alone.
    /// </summary>
    public sealed class DocBizService : IDocBizService
    {
        #region Bizes

        #region Biz

		#region BizDocReCalc

        /// <summary>
        /// Full document recalculation in a fixed order: spread document discounts, sum totals and
        /// VAT, update the debt item, then run the document's hooks. The two flags tell the
        /// spreading which side of a discount the user edited, the amount or the rate, so that the
        /// edited side is kept and the other is derived from it.
        /// </summary>
        public void BizDocReCalc(IDocBiz docBiz, bool suppressUpdateDebt = false, bool discountPriceTotalSTAFFChanged = false, bool discountPriceTotalRateADDCOSTSChanged = false)
        {
            // Returning here skips everything, including totals, debt and validation, so a caller
            // that sets SuppressBizDocRecalc must trigger a recalculation itself afterwards.
            if (docBiz.SuppressBizDocRecalc) { return; }

            // Any IDVATCalcType other than 10 or 20 skips discount spreading, but totals, debt and
            // hooks below still run.
            switch (docBiz.IDVATCalcType)
            {
                case 10:
                    this.BizDocReCalcDownSideUp(docBiz, discountPriceTotalSTAFFChanged, discountPriceTotalRateADDCOSTSChanged);
                    break;

                case 20:
                    this.BizDocReCalcUpSideDown(docBiz, discountPriceTotalSTAFFChanged, discountPriceTotalRateADDCOSTSChanged);
                    break;
            }
            // Runs after the spreading so that any item changes made by writing the share
            // discounts are in place before the item totals are summed.
            this.BizDocCalcTotalPrice(docBiz);

            if (!suppressUpdateDebt)
            {
                // Must follow BizDocCalcTotalPrice because it copies the freshly computed
                // PriceTotalInclVAT into the debt item.
                this.UpdateDebt(docBiz);
            }

            // The hooks run last so that they see the final totals, VAT lines and debt.
            docBiz.OnBizDocRecalc();
            docBiz.ValidateVATReverseCharge();
            docBiz.ValidateVATNumCheck(false);
            docBiz.CreditStateRefresh();
        }

        /// <summary>
        /// Spreads the four document-level discount kinds over the items flagged
        /// IsDocDiscountPriceShare, in proportion to each item's Amount × PriceUnitExclVAT. Each
        /// kind is added to the item's excl-VAT share, and the last item takes the remainder so the
        /// shares add up exactly to the document amount. The matching incl-VAT document totals are
        /// not computed here. They are read back as the change in each item's
        /// DiscountPriceTotalInclVATSHARE caused by the excl-VAT write.
        /// </summary>
        private void BizDocReCalcDownSideUp(IDocBiz docBiz, bool discountPriceTotalSTAFFChanged, bool discountPriceTotalRateADDCOSTSChanged)
        {
            // With none of the four discount codes present the method leaves every value
            // untouched.
            if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF") ||
                docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS") ||
                docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER") ||
                docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
            {
                // Jestli existuje sleva na polozce pro rozpočítání
                if (docBiz.HasAnyDocDiscountPriceShareFlow)
                {
                    // Pairs each sharing item with its weight; list order decides which item is
                    // last and receives the remainder.
                    List<Tuple<IFlowBiz, decimal>> docDiscountPriceShares = new List<Tuple<IFlowBiz, decimal>>();
                    // Sum of all weights; a zero sum makes every proportional share zero instead
                    // of dividing by zero.
                    decimal docPriceTotalExclVATShareSum = 0;

                    foreach (IFlowBiz flowBiz in docBiz.FlowCollection)
                    {
                        if (flowBiz.IsDocDiscountPriceShare)
                        {
                            // Every discount kind below adds to this field with +=, so it is
                            // cleared first; otherwise each recalculation would stack the previous
                            // run's shares on top.
                            flowBiz.DiscountPriceTotalExclVATSHARE = 0; // vynulovat předchozí sdílenou slevu

                            // The weight uses the undiscounted unit price times amount, not the
                            // item total, so existing discounts do not shift the split. Example:
                            // items of 2 × 50 and 1 × 300 give weights 100 and 300 and a sum of
                            // 400.
                            var flowPriceTotalExclVAT = flowBiz.Amount * flowBiz.PriceUnitExclVAT;
                            docPriceTotalExclVATShareSum += flowPriceTotalExclVAT;

                            docDiscountPriceShares.Add(new Tuple<IFlowBiz, decimal>(flowBiz, flowPriceTotalExclVAT));
                        }
                    }

                    // dostupné celkové slevy
                    // DiscountPriceTotalSTAFF
                    // DiscountPriceTotalADDCOSTS
                    // DiscountPriceTotalPARTNER
                    // DiscountPriceTotalPAYMENT
                    // před každým přepočtem se k nule vynuluje cena položky získaná z předchozího přepočtu

                    // na začátku se dá pro každou položku spočítat hodnota cena-bez-dph-sdílená a cena-s-dph-sdílená
                    // v rámci cyklu se přičte právě aktuálně potřebná sleva.

                    //Sleva pro zaměstnance doklad
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                    {
                        decimal docDiscountPriceExclVATShareRest = 0;
                        // If the STAFF amount was not the edited value and a rate is set
                        // (decimal.MinValue means not set), the amount is derived from the rate.
                        // Example: rate 10 on a sum of 400 gives 40; otherwise the stored excl-VAT
                        // STAFF amount is spread as it stands.
                        if (!discountPriceTotalSTAFFChanged && docBiz.DiscountPriceTotalSTAFFRate != decimal.MinValue)
                        {
                            docDiscountPriceExclVATShareRest = docPriceTotalExclVATShareSum * (docBiz.DiscountPriceTotalSTAFFRate / 100);
                        }
                        else
                        {
                            docDiscountPriceExclVATShareRest = docBiz.DiscountPriceTotalExclVATSTAFF;
                        }

                        decimal flowDiscountPriceExclVATShareSUM = 0;
                        decimal flowDiscountPriceInclVATShareSUM = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            // Captured before the write so the change in the item's incl-VAT share
                            // can be measured afterwards.
                            var flowDiscountPriceInclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE;

                            // Every item but the last gets its exact proportional share. Example
                            // with weights 100 and 300 and an amount of 40: the first gets 100 /
                            // 400 × 40 = 10 and the last gets 40 − 10 = 30.
                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                var flowDiscountPriceExclVATShare = docPriceTotalExclVATShareSum != decimal.Zero ? docDiscountPriceShare.Item2 / docPriceTotalExclVATShareSum * docDiscountPriceExclVATShareRest : decimal.Zero;

                                flowDiscountPriceExclVATShareSUM += flowDiscountPriceExclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }
                            else
                            {
                                // Taking the remainder instead of a proportion guarantees the
                                // shares sum exactly to the document amount.
                                var flowDiscountPriceExclVATShare = docDiscountPriceExclVATShareRest - flowDiscountPriceExclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }

                            // Adds only this item's change in the incl-VAT share, so values
                            // already there from earlier discount kinds do not count twice.
                            flowDiscountPriceInclVATShareSUM += (docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE - flowDiscountPriceInclVATShareOLD);
                        }

                        // The side that was not edited is written back. After a rate-driven run
                        // the amount is stored; after an amount edit the rate is derived, e.g. 30
                        // of a 400 sum gives 7.5.
                        if (!discountPriceTotalSTAFFChanged)
                        {
                            docBiz.DiscountPriceTotalExclVATSTAFFInternal = docDiscountPriceExclVATShareRest;
                        }
                        else
                        {
                            docBiz.DiscountPriceTotalSTAFFRateInternal = docPriceTotalExclVATShareSum != decimal.Zero ? docDiscountPriceExclVATShareRest / docPriceTotalExclVATShareSum * 100 : decimal.Zero;
                        }

                        // The incl-VAT STAFF total is the sum of the per-item changes measured in
                        // the loop.
                        docBiz.DiscountPriceTotalInclVATSTAFFInternal = flowDiscountPriceInclVATShareSUM;
                    }

                    //Jiné náklady doklad
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                    {
                        decimal docDiscountPriceExclVATShareRest = 0;
                        // For ADDCOSTS the flag works the other way round from STAFF. With the
                        // flag false, the stored amount is spread and the rate is derived
                        // afterwards. With the flag true, the amount comes from the rate, e.g. 5
                        // on a sum of 400 gives 20. A zero rate with the flag true leaves the
                        // amount at 0.
                        if (!discountPriceTotalRateADDCOSTSChanged)
                        {
                            docDiscountPriceExclVATShareRest = docBiz.DiscountPriceTotalExclVATADDCOSTS;
                        }
                        else if (docBiz.DiscountPriceTotalADDCOSTSRate != decimal.Zero)
                        {
                            docDiscountPriceExclVATShareRest = docPriceTotalExclVATShareSum * (docBiz.DiscountPriceTotalADDCOSTSRate / 100);
                        }

                        decimal flowDiscountPriceExclVATShareSUM = 0;
                        decimal flowDiscountPriceInclVATShareSUM = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            var flowDiscountPriceInclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE;

                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                // Unlike the other kinds, each non-last ADDCOSTS share goes
                                // through PriceRoundDial.Round with a 0.01 step, and the last
                                // item's remainder absorbs the rounding. For an amount of 10 over
                                // three equal weights, rounding to the nearest cent gives 3.33,
                                // 3.33 and 3.34.
                                var flowDiscountPriceExclVATShare = docPriceTotalExclVATShareSum != decimal.Zero ? PriceRoundDial.Round(docDiscountPriceShare.Item2 / docPriceTotalExclVATShareSum * docDiscountPriceExclVATShareRest, 0.01M) : decimal.Zero;

                                flowDiscountPriceExclVATShareSUM += flowDiscountPriceExclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }
                            else
                            {
                                var flowDiscountPriceExclVATShare = docDiscountPriceExclVATShareRest - flowDiscountPriceExclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }

                            flowDiscountPriceInclVATShareSUM += (docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE - flowDiscountPriceInclVATShareOLD);
                        }

                        // Mirrors the choice above: an amount-driven run derives the rate from
                        // amount over sum, and a rate-driven run stores the derived amount.
                        if (!discountPriceTotalRateADDCOSTSChanged)
                        {
                            docBiz.DiscountPriceTotalADDCOSTSRateInternal = docPriceTotalExclVATShareSum != decimal.Zero ? docDiscountPriceExclVATShareRest / docPriceTotalExclVATShareSum * 100 : decimal.Zero;
                        }
                        else
                        {
                            docBiz.DiscountPriceTotalExclVATADDCOSTSInternal = docDiscountPriceExclVATShareRest;
                        }

                        docBiz.DiscountPriceTotalInclVATADDCOSTSInternal = flowDiscountPriceInclVATShareSUM;
                    }

                    //Jiné náklady - partner
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
                    {
                        decimal docDiscountPriceExclVATShareRest = 0;
                        // The PARTNER amount always comes from its rate; there is no amount-edited
                        // path, so a stored excl-VAT PARTNER value is overwritten on every run.
                        docDiscountPriceExclVATShareRest = docPriceTotalExclVATShareSum * (docBiz.DiscountPriceTotalPARTNERRate / 100);

                        decimal flowDiscountPriceExclVATShareSUM = 0;
                        decimal flowDiscountPriceInclVATShareSUM = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            var flowDiscountPriceInclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE;

                            // Same proportional split with remainder to the last item as for
                            // STAFF, without rounding.
                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                var flowDiscountPriceExclVATShare = docPriceTotalExclVATShareSum != decimal.Zero ? docDiscountPriceShare.Item2 / docPriceTotalExclVATShareSum * docDiscountPriceExclVATShareRest : decimal.Zero;

                                flowDiscountPriceExclVATShareSUM += flowDiscountPriceExclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }
                            else
                            {
                                var flowDiscountPriceExclVATShare = docDiscountPriceExclVATShareRest - flowDiscountPriceExclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }

                            flowDiscountPriceInclVATShareSUM += (docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE - flowDiscountPriceInclVATShareOLD);
                        }

                        // Stores the rate-derived amount; the incl-VAT total again comes from the
                        // measured per-item changes.
                        docBiz.DiscountPriceTotalExclVATPARTNERInternal = docDiscountPriceExclVATShareRest;

                        docBiz.DiscountPriceTotalInclVATPARTNERInternal = flowDiscountPriceInclVATShareSUM;
                    }

                    //Jiné náklady
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                    {
                        decimal docDiscountPriceExclVATShareRest = 0;
                        // PAYMENT, like PARTNER, is always rate-driven and is spread last, after
                        // the other three kinds have been added to the same items.
                        docDiscountPriceExclVATShareRest = docPriceTotalExclVATShareSum * (docBiz.DiscountPriceTotalPAYMENTRate / 100);

                        decimal flowDiscountPriceExclVATShareSUM = 0;
                        decimal flowDiscountPriceInclVATShareSUM = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            var flowDiscountPriceInclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE;

                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                var flowDiscountPriceExclVATShare = docPriceTotalExclVATShareSum != decimal.Zero ? docDiscountPriceShare.Item2 / docPriceTotalExclVATShareSum * docDiscountPriceExclVATShareRest : decimal.Zero;

                                flowDiscountPriceExclVATShareSUM += flowDiscountPriceExclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }
                            else
                            {
                                var flowDiscountPriceExclVATShare = docDiscountPriceExclVATShareRest - flowDiscountPriceExclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE += flowDiscountPriceExclVATShare;
                            }

                            flowDiscountPriceInclVATShareSUM += (docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE - flowDiscountPriceInclVATShareOLD);
                        }

                        docBiz.DiscountPriceTotalExclVATPAYMENTInternal = docDiscountPriceExclVATShareRest;

                        docBiz.DiscountPriceTotalInclVATPAYMENTInternal = flowDiscountPriceInclVATShareSUM;
                    }
                }

                // neexistuje sleva na polozce pro rozpočítání
                else
                {
                    // No item is flagged for sharing, so there is nothing to spread onto. The
                    // document totals of each present kind are zeroed, and only ADDCOSTS also has
                    // its rate zeroed; STAFF, PARTNER and PAYMENT rates are kept for a later run.
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalExclVATSTAFFInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATSTAFFInternal = decimal.Zero;
                    }

                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalADDCOSTSRateInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalExclVATADDCOSTSInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATADDCOSTSInternal = decimal.Zero;
                    }

                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalExclVATPARTNERInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATPARTNERInternal = decimal.Zero;
                    }

                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalExclVATPAYMENTInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATPAYMENTInternal = decimal.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Incl-VAT mirror of BizDocReCalcDownSideUp, used for IDVATCalcType 20. Weights are Amount
        /// × PriceUnitInclVAT, only the items' incl-VAT shares are reset and written, and each
        /// kind's excl-VAT document total is the sum of the changes this causes in
        /// DiscountPriceTotalExclVATSHARE. The choice between rate and amount, the remainder to the
        /// last item and the 0.01 step for ADDCOSTS are the same as in the excl-VAT version.
        /// </summary>
        private void BizDocReCalcUpSideDown(IDocBiz docBiz, bool discountPriceTotalSTAFFChanged, bool discountPriceTotalRateADDCOSTSChanged)
        {
            if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF") ||
                docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS") ||
                docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER") ||
                docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
            {
                // Jestli existuje sleva na polozce pro rozpočítání
                if (docBiz.HasAnyDocDiscountPriceShareFlow)
                {
                    List<Tuple<IFlowBiz, decimal>> docDiscountPriceShares = new List<Tuple<IFlowBiz, decimal>>();
                    decimal docPriceTotalInclVATShareSum = 0;

                    foreach (IFlowBiz flowBiz in docBiz.FlowCollection)
                    {
                        if (flowBiz.IsDocDiscountPriceShare)
                        {
                            // Cleared for the same reason as in the excl-VAT version: each
                            // discount kind adds with +=.
                            flowBiz.DiscountPriceTotalInclVATSHARE = 0; // vynulovat předchozí sdílenou slevu

                            // Example: 2 × 60.50 and 1 × 121 give weights 121 and 121 and a sum of
                            // 242.
                            var flowPriceTotalInclVAT = flowBiz.Amount * flowBiz.PriceUnitInclVAT;
                            docPriceTotalInclVATShareSum += flowPriceTotalInclVAT;

                            docDiscountPriceShares.Add(new Tuple<IFlowBiz, decimal>(flowBiz, flowPriceTotalInclVAT));
                        }
                    }

                    // dostupné celkové slevy
                    // DiscountPriceTotalSTAFF
                    // DiscountPriceTotalADDCOSTS
                    // DiscountPriceTotalPARTNER
                    // DiscountPriceTotalPAYMENT
                    // před každým přepočtem se k nule vynuluje cena položky získaná z předchozího přepočtu

                    // na začátku se dá pro každou položku spočítat hodnota cena-bez-dph-sdílená a cena-s-dph-sdílená
                    // v rámci cyklu se přičte právě aktuálně potřebná sleva.

                    //Sleva pro zaměstnance doklad
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                    {
                        decimal docDiscountPriceInclVATShareRest = 0;
                        // A set STAFF rate, when the amount was not the edited value, yields the
                        // incl-VAT amount, e.g. 10 on 242 gives 24.20; otherwise the stored
                        // incl-VAT amount is spread.
                        if (!discountPriceTotalSTAFFChanged && docBiz.DiscountPriceTotalSTAFFRate != decimal.MinValue)
                        {
                            docDiscountPriceInclVATShareRest = docPriceTotalInclVATShareSum * (docBiz.DiscountPriceTotalSTAFFRate / 100);
                        }
                        else
                        {
                            docDiscountPriceInclVATShareRest = docBiz.DiscountPriceTotalInclVATSTAFF;
                        }

                        decimal flowDiscountPriceInclVATShareSUM = 0;
                        decimal flowDiscountPriceExclVATShareSUM2 = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            // Remembers the excl-VAT share so that the loop can measure how the
                            // incl-VAT write changed it.
                            var flowDiscountPriceExclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE;

                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                var flowDiscountPriceInclVATShare = docPriceTotalInclVATShareSum != decimal.Zero ? docDiscountPriceShare.Item2 / docPriceTotalInclVATShareSum * docDiscountPriceInclVATShareRest : decimal.Zero;

                                flowDiscountPriceInclVATShareSUM += flowDiscountPriceInclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }
                            else
                            {
                                // Last item takes the remainder; with the example above, 24.20 −
                                // 12.10 = 12.10.
                                var flowDiscountPriceInclVATShare = docDiscountPriceInclVATShareRest - flowDiscountPriceInclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }

                            flowDiscountPriceExclVATShareSUM2 += (docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE - flowDiscountPriceExclVATShareOLD);
                        }

                        // Stores the derived amount after a rate-driven run, or derives the rate
                        // (amount / sum × 100) after an amount edit.
                        if (!discountPriceTotalSTAFFChanged)
                        {
                            docBiz.DiscountPriceTotalInclVATSTAFFInternal = docDiscountPriceInclVATShareRest;
                        }
                        else
                        {
                            docBiz.DiscountPriceTotalSTAFFRateInternal = docPriceTotalInclVATShareSum != decimal.Zero ? docDiscountPriceInclVATShareRest / docPriceTotalInclVATShareSum * 100 : decimal.Zero;
                        }

                        // The sum of excl-VAT changes becomes the document's excl-VAT STAFF total.
                        docBiz.DiscountPriceTotalExclVATSTAFFInternal = flowDiscountPriceExclVATShareSUM2;
                    }

                    //Jiné náklady doklad
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                    {
                        decimal docDiscountPriceInclVATShareRest = 0;
                        // The flag is read as in the excl-VAT version: false spreads the stored
                        // incl-VAT amount, true derives it from a nonzero rate.
                        if (!discountPriceTotalRateADDCOSTSChanged)
                        {
                            docDiscountPriceInclVATShareRest = docBiz.DiscountPriceTotalInclVATADDCOSTS;
                        }
                        else if (docBiz.DiscountPriceTotalADDCOSTSRate != decimal.Zero)
                        {
                            docDiscountPriceInclVATShareRest = docPriceTotalInclVATShareSum * (docBiz.DiscountPriceTotalADDCOSTSRate / 100);
                        }

                        decimal flowDiscountPriceInclVATShareSUM = 0;
                        decimal flowDiscountPriceExclVATShareSUM2 = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            var flowDiscountPriceExclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE;

                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                // Non-last shares go through PriceRoundDial.Round with a 0.01
                                // step; the last item's remainder keeps the total exact.
                                var flowDiscountPriceInclVATShare = docPriceTotalInclVATShareSum != decimal.Zero ? PriceRoundDial.Round(docDiscountPriceShare.Item2 / docPriceTotalInclVATShareSum * docDiscountPriceInclVATShareRest, 0.01M) : decimal.Zero;

                                flowDiscountPriceInclVATShareSUM += flowDiscountPriceInclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }
                            else
                            {
                                var flowDiscountPriceInclVATShare = docDiscountPriceInclVATShareRest - flowDiscountPriceInclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }

                            flowDiscountPriceExclVATShareSUM2 += (docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE - flowDiscountPriceExclVATShareOLD);
                        }

                        // Derives the rate from the spread amount, or stores the rate-derived
                        // amount, whichever side was not edited.
                        if (!discountPriceTotalRateADDCOSTSChanged)
                        {
                            docBiz.DiscountPriceTotalADDCOSTSRateInternal = docPriceTotalInclVATShareSum != decimal.Zero ? docDiscountPriceInclVATShareRest / docPriceTotalInclVATShareSum * 100 : decimal.Zero;
                        }
                        else
                        {
                            docBiz.DiscountPriceTotalInclVATADDCOSTSInternal = docDiscountPriceInclVATShareRest;
                        }

                        docBiz.DiscountPriceTotalExclVATADDCOSTSInternal = flowDiscountPriceExclVATShareSUM2;
                    }

                    //Jiné náklady - partner
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
                    {
                        decimal docDiscountPriceInclVATShareRest = 0;
                        // Always computed from the rate, as in the excl-VAT version.
                        docDiscountPriceInclVATShareRest = docPriceTotalInclVATShareSum * (docBiz.DiscountPriceTotalPARTNERRate / 100);

                        decimal flowDiscountPriceInclVATShareSUM = 0;
                        decimal flowDiscountPriceExclVATShareSUM2 = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            var flowDiscountPriceExclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE;

                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                var flowDiscountPriceInclVATShare = docPriceTotalInclVATShareSum != decimal.Zero ? docDiscountPriceShare.Item2 / docPriceTotalInclVATShareSum * docDiscountPriceInclVATShareRest : decimal.Zero;

                                flowDiscountPriceInclVATShareSUM += flowDiscountPriceInclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }
                            else
                            {
                                var flowDiscountPriceInclVATShare = docDiscountPriceInclVATShareRest - flowDiscountPriceInclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }

                            flowDiscountPriceExclVATShareSUM2 += (docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE - flowDiscountPriceExclVATShareOLD);
                        }

                        // The incl-VAT amount is stored as derived; the excl-VAT total is the
                        // measured sum of changes.
                        docBiz.DiscountPriceTotalInclVATPARTNERInternal = docDiscountPriceInclVATShareRest;

                        docBiz.DiscountPriceTotalExclVATPARTNERInternal = flowDiscountPriceExclVATShareSUM2;
                    }

                    //Jiné náklady
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                    {
                        decimal docDiscountPriceInclVATShareRest = 0;
                        // PAYMENT is rate-driven and is spread last onto the same items.
                        docDiscountPriceInclVATShareRest = docPriceTotalInclVATShareSum * (docBiz.DiscountPriceTotalPAYMENTRate / 100);

                        decimal flowDiscountPriceInclVATShareSUM = 0;
                        decimal flowDiscountPriceExclVATShareSUM2 = 0;

                        for (var i = 0; i < docDiscountPriceShares.Count; i++)
                        {
                            var docDiscountPriceShare = docDiscountPriceShares[i];

                            var flowDiscountPriceExclVATShareOLD = docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE;

                            if (i < docDiscountPriceShares.Count - 1)
                            {
                                var flowDiscountPriceInclVATShare = docPriceTotalInclVATShareSum != decimal.Zero ? docDiscountPriceShare.Item2 / docPriceTotalInclVATShareSum * docDiscountPriceInclVATShareRest : decimal.Zero;

                                flowDiscountPriceInclVATShareSUM += flowDiscountPriceInclVATShare;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }
                            else
                            {
                                var flowDiscountPriceInclVATShare = docDiscountPriceInclVATShareRest - flowDiscountPriceInclVATShareSUM;

                                docDiscountPriceShare.Item1.DiscountPriceTotalInclVATSHARE += flowDiscountPriceInclVATShare;
                            }

                            flowDiscountPriceExclVATShareSUM2 += (docDiscountPriceShare.Item1.DiscountPriceTotalExclVATSHARE - flowDiscountPriceExclVATShareOLD);
                        }

                        docBiz.DiscountPriceTotalInclVATPAYMENTInternal = docDiscountPriceInclVATShareRest;

                        docBiz.DiscountPriceTotalExclVATPAYMENTInternal = flowDiscountPriceExclVATShareSUM2;
                    }
                }

                // neexistuje sleva na polozce pro rozpočítání
                else
                {
                    // Same zeroing as the excl-VAT version when no item shares the discounts; only
                    // the ADDCOSTS rate is reset.
                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalExclVATSTAFFInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATSTAFFInternal = decimal.Zero;
                    }

                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalADDCOSTSRateInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalExclVATADDCOSTSInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATADDCOSTSInternal = decimal.Zero;
                    }

                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalExclVATPARTNERInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATPARTNERInternal = decimal.Zero;
                    }

                    if (docBiz.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                    {
                        // Slevy na celý doklad
                        docBiz.DiscountPriceTotalExclVATPAYMENTInternal = decimal.Zero;
                        docBiz.DiscountPriceTotalInclVATPAYMENTInternal = decimal.Zero;
                    }
                }
            }
        }

		#endregion

        /// <summary>
        /// Sums document totals and VAT lines per VAT rate from the items included in the document
        /// price, together with the debt and payment items. The items' VATBase and VATValue come
        /// from FlowBizFlowReCalc. Each rate group's total is written through the document property
        /// and read back, and any difference is kept as rounding. The rounding on the other VAT
        /// side is derived through PriceRoundDial.Round with role 1011.
        /// </summary>
        private void BizDocCalcTotalPrice(IDocBiz docBiz)
        {
            // Items without a VAT id (int.MinValue) are left out of totals and VAT. A Tuple holds
            // at most seven items, so the eighth value, VATValue, sits in a nested Tuple read
            // later as Rest.Item1.
            var docFlows = from p in docBiz.FlowCollection where p.IsIncludedInDocPrice && p.IDTaxVAT != int.MinValue select new Tuple<int, decimal, bool, decimal, decimal, bool, decimal, Tuple<decimal>>(p.IDTaxVAT, p.TaxVATRate, p.IsIncludedInDocPrice, p.PriceTotalExclVAT, p.PriceTotalInclVAT, p.CalcVAT, p.VATBase, new Tuple<decimal>(p.VATValue));
            // Debt and payment items also count when they only carry VAT (CalcVAT) without being
            // in the document price. Such entries add to the VAT lines below but not to the
            // totals, because Item3 is false for them.
            var docFlowsForDebtPayment = !docBiz.HasFlowForDebtPaymentCollection ? new Tuple<int, decimal, bool, decimal, decimal, bool, decimal, Tuple<decimal>>[0] : from p in docBiz.FlowForDebtPaymentCollection where (p.IsIncludedInDocPrice || p.CalcVAT) && p.IDTaxVAT != int.MinValue select new Tuple<int, decimal, bool, decimal, decimal, bool, decimal, Tuple<decimal>>(p.IDTaxVAT, p.TaxVATRate, p.IsIncludedInDocPrice, p.PriceTotalExclVAT, p.PriceTotalInclVAT, p.CalcVAT, p.VATBase, new Tuple<decimal>(p.VATValue));
            // ToDictionary runs both queries at this point, so later writes to the document's
            // totals do not change the item values being summed. Each key is a VAT id with the
            // list of its items.
            var docFlowsAll = (from p in docFlows.Concat(docFlowsForDebtPayment) group p by p.Item1
                              into m
                              select new { Key = m.Key, Items = m.ToList() }).ToDictionary(k => k.Key, l => l.Items);

            //Výpočet DPH
            if (docBiz.CalcVAT)
            {
                // Every existing VAT line is reset to zero base and value first, so a rate that no
                // longer has any items keeps a zero line instead of stale amounts.
                foreach (DocVAT docVAT in (Collection<DocVAT>)docBiz.DocVATCollection)
                {
                    docBiz.DocVATCollection.SetDocVAT(docVAT.IDTaxVAT, docVAT.TaxVATRate, decimal.Zero, decimal.Zero);
                }
            }

            {
                decimal docPriceTotalExclVATSum = 0;
                decimal docPriceTotalInclVATSum = 0;
                decimal docPriceTotalInclVATRoundSum = 0;
                decimal docPriceTotalExclVATRoundSum = 0;
                decimal flowPriceTotalExclVATSum = 0;
                decimal flowPriceTotalInclVATSum = 0;
                decimal flowPriceTotalCalcVATExclSum = 0;
                decimal flowPriceTotalCalcVATInclSum = 0;
                decimal docVATBase = 0;
                decimal docVATValue = 0;
                var docTaxVATRate = 0.0M;
                decimal docPriceTotalRound = 0;

                // For IDVATCalcType other than 10 or 20 neither total is written, but both
                // rounding totals are still set to zero below.
                switch (docBiz.IDVATCalcType)
                {
                    case 10://Down Side Up
                        foreach (var docFlow in docFlowsAll)
                        {
                            // All per-group sums are reset at the start of each VAT-rate group;
                            // only the doc-level sums accumulate across groups.
                            flowPriceTotalInclVATSum = 0;
                            flowPriceTotalExclVATSum = 0;
                            flowPriceTotalCalcVATExclSum = 0;
                            docVATBase = 0;
                            docVATValue = 0;
                            docPriceTotalRound = 0;
                            // The group's rate is read from its first item; GroupBy never yields
                            // an empty group, so index 0 exists.
                            docTaxVATRate = docFlow.Value[0].Item2;

                            foreach (var docFlowItem in docFlow.Value)
                            {
                                // Only items counted in the document price add to the totals;
                                // VAT-only debt or payment entries skip this.
                                if (docFlowItem.Item3)
                                {
                                    flowPriceTotalInclVATSum += docFlowItem.Item5;
                                    flowPriceTotalExclVATSum += docFlowItem.Item4;
                                }

                                // VAT is collected only when both the document and the item
                                // calculate VAT, using the VAT base and value already stored on
                                // the item.
                                if (docBiz.CalcVAT && docFlowItem.Item6)
                                {
                                    if (docFlowItem.Item3)
                                    {
                                        flowPriceTotalCalcVATExclSum += docFlowItem.Item5;
                                    }

                                    docVATBase += docFlowItem.Item7;
                                    docVATValue += docFlowItem.Rest.Item1;
                                }
                            }

                            if (docBiz.CalcVAT && docVATBase != decimal.Zero)
                            {
                                if (flowPriceTotalCalcVATExclSum != decimal.Zero)
                                {
                                    docBiz.PriceTotalExclVAT = flowPriceTotalCalcVATExclSum;
                                }

                                // A group whose VAT base sums to zero does not write a line, so it
                                // keeps the zero values set above.
                                docBiz.DocVATCollection.SetDocVAT(docFlow.Key, docTaxVATRate, docVATBase, docVATValue);
                            }

                            // The group sum is written through the document property and read
                            // back. Any difference the property introduces is this group's
                            // excl-VAT rounding; it is zero when the value is stored as given.
                            docBiz.PriceTotalExclVAT = flowPriceTotalExclVATSum;
                            docPriceTotalRound = docBiz.PriceTotalExclVAT - flowPriceTotalExclVATSum;

                            docPriceTotalExclVATSum += docBiz.PriceTotalExclVAT;
                            docPriceTotalInclVATSum += flowPriceTotalInclVATSum;
                            docPriceTotalExclVATRoundSum += docPriceTotalRound;
                            // The excl-VAT rounding is turned into incl-VAT rounding at the
                            // group's rate. Example: 0.10 at rate 0.21 gives 0.121 before
                            // PriceRoundDial.Round with role 1011 for the document currency.
                            docPriceTotalInclVATRoundSum += PriceRoundDial.Round(docBiz.IDCurrency, 1011, docPriceTotalRound * (Decimal.One + docTaxVATRate));
                        }

                        // Document totals are set only once all groups are summed: excl-VAT is the
                        // sum of the groups' read-back values, and incl-VAT adds the converted
                        // rounding.
                        docBiz.PriceTotalExclVAT = docPriceTotalExclVATSum;
                        docBiz.PriceTotalInclVAT = docPriceTotalInclVATSum + docPriceTotalInclVATRoundSum;
                        // Replaces the accumulated per-group incl-VAT rounding with the difference
                        // that writing PriceTotalInclVAT just introduced. This value, not the
                        // per-group sum, is what ends up in PriceTotalRoundInclVAT.
                        docPriceTotalInclVATRoundSum = docBiz.PriceTotalInclVAT - (docPriceTotalInclVATSum + docPriceTotalInclVATRoundSum);

                        break;

                    // Mirror of case 10 on the incl-VAT side: each group's incl-VAT sum is written
                    // and read back, and its rounding is converted to excl-VAT by dividing by 1 +
                    // rate.
                    case 20://Up Side Down
                        foreach (var docFlow in docFlowsAll)
                        {
                            flowPriceTotalInclVATSum = 0;
                            flowPriceTotalExclVATSum = 0;
                            flowPriceTotalCalcVATInclSum = 0;
                            docVATBase = 0;
                            docVATValue = 0;
                            docPriceTotalRound = 0;
                            docTaxVATRate = docFlow.Value[0].Item2;

                            foreach (var docFlowItem in docFlow.Value)
                            {
                                if (docFlowItem.Item3)
                                {
                                    flowPriceTotalInclVATSum += docFlowItem.Item5;
                                    flowPriceTotalExclVATSum += docFlowItem.Item4;
                                }

                                if (docBiz.CalcVAT && docFlowItem.Item6)
                                {
                                    if (docFlowItem.Item3)
                                    {
                                        flowPriceTotalCalcVATInclSum += docFlowItem.Item5;
                                    }

                                    docVATBase += docFlowItem.Item7;
                                    docVATValue += docFlowItem.Rest.Item1;
                                }
                            }

                            if (docBiz.CalcVAT && docVATBase != decimal.Zero)
                            {
                                if (flowPriceTotalCalcVATInclSum != decimal.Zero)
                                {
                                    docBiz.PriceTotalInclVAT = flowPriceTotalCalcVATInclSum;
                                }

                                docBiz.DocVATCollection.SetDocVAT(docFlow.Key, docTaxVATRate, docVATBase, docVATValue);
                            }

                            // Overwrites any value set just above with the group's incl-VAT sum;
                            // the read-back difference is this group's incl-VAT rounding.
                            docBiz.PriceTotalInclVAT = flowPriceTotalInclVATSum;
                            docPriceTotalRound = docBiz.PriceTotalInclVAT - flowPriceTotalInclVATSum;

                            docPriceTotalInclVATSum += docBiz.PriceTotalInclVAT;
                            docPriceTotalExclVATSum += flowPriceTotalExclVATSum;
                            docPriceTotalInclVATRoundSum += docPriceTotalRound;
                            // Example: incl-VAT rounding of 0.121 at rate 0.21 gives 0.10 before
                            // rounding with role 1011.
                            docPriceTotalExclVATRoundSum += PriceRoundDial.Round(docBiz.IDCurrency, 1011, docPriceTotalRound / (decimal.One + docTaxVATRate));
                        }

                        docBiz.PriceTotalInclVAT = docPriceTotalInclVATSum;
                        // Here the excl-VAT total includes the accumulated rounding, and both
                        // rounding sums keep their accumulated values.
                        docBiz.PriceTotalExclVAT = docPriceTotalExclVATSum + docPriceTotalExclVATRoundSum;

                        break;
                }

                // Publishes the rounding computed by whichever case ran; both are zero for other
                // calc types.
                docBiz.PriceTotalRoundInclVAT = docPriceTotalInclVATRoundSum;
                docBiz.PriceTotalRoundExclVAT = docPriceTotalExclVATRoundSum;
            }
        }

        /// <summary>
        /// For the listed document types, keeps exactly one debt item in
        /// FlowForDebtPaymentCollection whose price equals the document's incl-VAT total, creating
        /// it on first use. Other document types are left unchanged.
        /// </summary>
        private void UpdateDebt(IDocBiz docBiz)
        {
            switch (docBiz.IDDocType)
            {
                case 10010:
                case 10011:
                case 10014:
                case 10015:
                case 10016:
                case 10022:
                case 10023:
                case 10035:
                    // Matches on IDObjectType and then casts; if no item matches, a new one is
                    // created below.
                    var flowForDebt = docBiz.FlowForDebtPaymentCollection.FirstOrDefault(f => f.IDObjectType == (int)FlowObjectType.FlowForDebt) as FlowForDebt;
                    if (flowForDebt == null)
                    {
                        // The new item gets the next row number from the collection; the remaining
                        // arguments are passed as they stand.
                        flowForDebt = FlowForDebt.New(docBiz.IDDoc, docBiz.FlowForDebtPaymentCollection.GetNewRowNumber(), 30, 0, int.MinValue, int.MinValue);
                        docBiz.FlowForDebtPaymentCollection.AddNew(flowForDebt);
                    }
                    // The receivable is the total incl VAT, whichever side the calc type works
                    // from.
                    flowForDebt.Price = docBiz.PriceTotalInclVAT;
                    break;
            }
        }

        /// <summary>
        /// Rounds an incl-VAT document total through the document found as the child's parent.
        /// Currency 1 with pay type 2 or 3 rounds to whole units, half away from zero, so 10.50
        /// gives 11 and −10.50 gives −11. Every other case goes through PriceRoundDial.Round with
        /// the given role. Without a parent document the price is returned unchanged.
        /// </summary>
        public decimal RoundDocPriceTotalInclVAT(IChild docChild, int idPriceRoundRole, decimal price)
        {
            IDocBiz docBiz = null;

            if (docChild.TryGetParent<IDocBiz>(out docBiz))
            {
                if (docBiz.IDCurrency == 1)
                {
                    if (docBiz.IDPayType == 2 || docBiz.IDPayType == 3)
                    {
                        return Math.Round(price, 0, MidpointRounding.AwayFromZero);
                    }
                }

                return PriceRoundDial.Round(docBiz.IDCurrency, idPriceRoundRole, price);
            }

            return price;
        }

        /// <summary>
        /// Same lookup as RoundDocPriceTotalInclVAT but without the whole-unit case: the role and
        /// the document currency alone decide the rounding.
        /// </summary>
        public decimal Round(IChild docChild, int idPriceRoundRole, decimal price)
        {
            IDocBiz docBiz = null;
            if (docChild.TryGetParent<IDocBiz>(out docBiz))
            {
                return PriceRoundDial.Round(docBiz.IDCurrency, idPriceRoundRole, price);
            }
            return price;
        }

        /// <summary>
        /// Defaults to false when the child has no parent document.
        /// </summary>
        public bool DiscountStaffReasonTypeRequired(IChild docChild)
        {
            IDocBiz docBiz = null;
            if (docChild.TryGetParent<IDocBiz>(out docBiz))
            {
                return docBiz.DiscountStaffReasonTypeRequired;
            }
            return false;
        }

        public void VATDateChanged(IDocBiz docBiz)
        {
            // Only for document types 10003 and 10011 does the document date follow the VAT date;
            // other types keep their own date.
            if (docBiz.IDDocType == 10003 || docBiz.IDDocType == 10011)
            {
                docBiz.DocDate = docBiz.VATDate;
            }
        }

        public void PayDateChanged(IDocBiz docBiz)
        {
            // A new payment date resets the payment type to 0 through the document's conditions.
            docBiz.DocBizCond.SetIDPaymentType(0);
        }

        /// <summary>
        /// Left empty, so editing a document total directly starts no recalculation here.
        /// </summary>
        public void PriceTotalInclVATChanged(IDocBiz docBiz)
        {
        }

        public void PriceTotalExclVATChanged(IDocBiz docBiz)
        {
        }

        /// <summary>
        /// The STAFF amount was edited: the recalculation keeps that amount and derives the rate
        /// from it.
        /// </summary>
        public void DiscountSTAFFChanged(IDocBiz docBiz)
        {
            this.BizDocReCalc(docBiz, suppressUpdateDebt: false, discountPriceTotalSTAFFChanged: true);
        }

        public void DiscountADDCOSTSChanged(IDocBiz docBiz)
        {
            // Neither flag is set, so ADDCOSTS spreads its stored amount and derives the rate, and
            // STAFF is derived from its rate if one is set.
            this.BizDocReCalc(docBiz, suppressUpdateDebt: false, discountPriceTotalSTAFFChanged: false);
        }

        public void DiscountPriceTotalSTAFFRateChanged(IDocBiz docBiz)
        {
            // Passing false lets a set STAFF rate produce the amount; a rate equal to
            // decimal.MinValue falls back to the stored amount.
            this.BizDocReCalc(docBiz, suppressUpdateDebt: false, discountPriceTotalSTAFFChanged: false);
        }

        public void DiscountPriceTotalADDCOSTSRateChanged(IDocBiz docBiz)
        {
            // For ADDCOSTS, true means the rate drives the amount (see the spreading methods),
            // which is the opposite sense of the STAFF flag.
            this.BizDocReCalc(docBiz, suppressUpdateDebt: false, discountPriceTotalRateADDCOSTSChanged: true);
        }

        public void DiscountPriceTotalPARTNERRateChanged(IDocBiz docBiz)
        {
            // PARTNER and PAYMENT are always derived from their rates, so no flag is needed.
            this.BizDocReCalc(docBiz, suppressUpdateDebt: false);
        }

        public void DiscountPriceTotalPAYMENTRateChanged(IDocBiz docBiz)
        {
            this.BizDocReCalc(docBiz, suppressUpdateDebt: false);
        }
        #endregion

        #region Flow

        public void FlowIDTaxVATChanged(IFlowBiz flowBiz)
        {
            // Looks up the VAT rate table by name through ToolSupport.GetDial and casts it to
            // TaxDial.
            TaxDial taxDial = (TaxDial)(AvalancheX.Components.ToolSupport.GetDial("TaxDialX"));
            // Copies ValidRate of the entry whose ID equals the item's IDTaxVAT; totals and VAT
            // are not recalculated from here.
            flowBiz.TaxVATRate = taxDial.First(v => v.ID == flowBiz.IDTaxVAT).ValidRate;
        }

        /// <summary>
        /// Acts only when the item belongs to a document. Items with price records get their price
        /// records updated for the new amount and their totals and VAT recalculated, and the
        /// document is recalculated; the item's own amount hook runs either way.
        /// </summary>
        public void FlowAmountChanged(IFlowBiz flowBiz)
        {
            IDocBiz docBiz = null;
            if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
            {
                if (flowBiz.HasFlowPriceCollection)
                {
                    // The price collection is told the calc type too, so it can update the side
                    // that this type treats as the source.
                    flowBiz.FlowPriceCollection.OnAmountChanged(flowBiz.Amount, docBiz.IDVATCalcType);

                    // Runs before the total recalculation so a zero-amount item is totalled with
                    // its STAFF discount already cleared.
                    this.FlowSetDiscountPriceTotalExclVATSTAFFInternalFromAmount(flowBiz);

                    this.FlowTotalPriceReCalc(flowBiz, bizDocReCalc: true);
                }

                flowBiz.OnAmountChanged(docBiz.IsAmountRestStoreEnabled);
            }
        }

        public void FlowAmountBlockChanged(IFlowBiz flowBiz)
        {
            IDocBiz docBiz = null;
            if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
            {
                // Passes the property name as a string together with the document type; the item
                // decides what follows from them.
                flowBiz.OnAmountBackorderBlockChanged("AmountBlock", docBiz.IDDocType);
            }
        }

        public void FlowAmountBackorderChanged(IFlowBiz flowBiz)
        {
            IDocBiz docBiz = null;
            if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
            {
                flowBiz.OnAmountBackorderBlockChanged("AmountBackorder", docBiz.IDDocType);
            }
        }

        public void FlowAmountShiftChanged(IFlowBiz flowBiz)
        {
            IDocBiz docBiz = null;
            if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
            {
                flowBiz.OnAmountShiftChanged(docBiz.IsAmountRestStoreEnabled);
            }
        }

        public void FlowPriceUnitInclVATExternalChanged(IFlowBiz flowBiz)
        {
        }

        public void FlowPriceUnitExclVATExternalChanged(IFlowBiz flowBiz)
        {
        }

        /// <summary>
        /// The unit price drives the totals, so the item and the whole document are recalculated
        /// before the item's own hook runs.
        /// </summary>
        public void FlowPriceUnitInclVATChanged(IFlowBiz flowBiz)
        {
            this.FlowTotalPriceReCalc(flowBiz, true);

            flowBiz.OnPriceUnitInclVATChanged();
        }

        public void FlowPriceUnitExclVATChanged(IFlowBiz flowBiz)
        {
            this.FlowTotalPriceReCalc(flowBiz, true);

            flowBiz.OnPriceUnitExclVATChanged();
        }

        /// <summary>
        /// The user edited the incl-VAT total. The unit price is derived from it and the excl-VAT
        /// total is converted from it, e.g. 121 at rate 0.21 gives 100, whatever the document's
        /// calc type. Then reward, item VAT and the document follow, and the item's hook runs last.
        /// </summary>
        public void FlowPriceTotalInclVATChanged(IFlowBiz flowBiz)
        {
            this.FlowSetPriceUnitInclVATInternalFromTotal(flowBiz);

            //S daní na základ
            this.FlowSetPriceTotalExclVATInternal(flowBiz, false);

            flowBiz.RewardReCalc();
            this.FlowBizFlowReCalc(flowBiz);
            this.FlowBizDocReCalc(flowBiz);

            flowBiz.OnPriceTotalInclVATChanged();
        }

        /// <summary>
        /// Mirror for an edited excl-VAT total: unit price from total, then incl-VAT = excl-VAT ×
        /// (1 + rate), e.g. 100 gives 121 at rate 0.21.
        /// </summary>
        public void FlowPriceTotalExclVATChanged(IFlowBiz flowBiz)
        {
            this.FlowSetPriceUnitExclVATInternalFromTotal(flowBiz);

            //Ze základu na s daní
            this.FlowSetPriceTotalInclVATInternal(flowBiz, false);

            flowBiz.RewardReCalc();
            this.FlowBizFlowReCalc(flowBiz);
            this.FlowBizDocReCalc(flowBiz);

            flowBiz.OnPriceTotalExclVATChanged();
        }

        #region Discounts events

        /// <summary>
        /// These discount handlers are empty; discount changes are handled through the price-record
        /// handlers further down.
        /// </summary>
        public void FlowDiscountPriceTotalInclVATSTAFFChanged(IFlowBiz flowBiz)
        {
        }

        public void FlowDiscountPriceTotalExclVATSTAFFChanged(IFlowBiz flowBiz)
        {
        }

        public void FlowDiscountPriceTotalInclVATSHAREChanged(IFlowBiz flowBiz)
        {
        }

        public void FlowDiscountPriceTotalExclVATSHAREChanged(IFlowBiz flowBiz)
        {
        }

        public void FlowDiscountPriceTotalInclVATADDITIONALChanged(IFlowBiz flowBiz)
        {
        }

        public void FlowDiscountPriceTotalExclVATADDITIONALChanged(IFlowBiz flowBiz)
        {
        }

        #endregion

        /// <summary>
        /// Fee unit prices enter the totals when IncludePHEInTotalPrice is set, so they trigger the
        /// same full recalculation as a unit price.
        /// </summary>
        public void FlowPHEPriceUnitInclVATChanged(IFlowBiz flowBiz)
        {
            this.FlowTotalPriceReCalc(flowBiz, true);
        }

        public void FlowPHEPriceUnitExclVATChanged(IFlowBiz flowBiz)
        {
            this.FlowTotalPriceReCalc(flowBiz, true);
        }

        public void FlowIDUnitChanged(IFlowBiz flowBiz)
        {
        }

        #region ReCalc

        /// <summary>
        /// Rebuilds the item's totals from its unit prices. For calc type 10 the excl-VAT total is
        /// summed and incl-VAT converted from it; for 20 the reverse. Example for type 10: unit 50
        /// × amount 2 − discount 10 = 90, then 90 × 1.21 = 108.9. Reward and item VAT always
        /// follow; the document only when bizDocReCalc is true.
        /// </summary>
        public void FlowTotalPriceReCalc(IFlowBiz flowBiz, bool bizDocReCalc)
        {
            //Stačí přepočítat celkovou cenu
            //Cena za jednotku se tím neovlivní
            //Čistě výpočtem získám z ceny za jednotku cenu celkovou

            IDocBiz docBiz = null;
            if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
            {
                // With a parent document of any other calc type neither total is changed, but
                // reward, VAT and optionally the document still run.
                switch (docBiz.IDVATCalcType)
                {
                    case 10: //Ze základu na s daní
                        this.FlowSetPriceTotalExclVATInternal(flowBiz, true);
                        this.FlowSetPriceTotalInclVATInternal(flowBiz, false);
                        break;

                    case 20: //S daní na základ
                        this.FlowSetPriceTotalInclVATInternal(flowBiz, true);
                        this.FlowSetPriceTotalExclVATInternal(flowBiz, false);
                        break;
                }
            }
            else
            {
                // Without a parent document both totals are summed from their own unit prices,
                // independently of each other.
                this.FlowSetPriceTotalExclVATInternal(flowBiz, true);
                this.FlowSetPriceTotalInclVATInternal(flowBiz, true);
            }

            flowBiz.RewardReCalc();
            this.FlowBizFlowReCalc(flowBiz);
            if (bizDocReCalc)
            {
                this.FlowBizDocReCalc(flowBiz);
            }
        }

        /// <summary>
        /// A new item gets its reward and VAT calculated, then the whole document is recalculated.
        /// Without a document only the item's VAT is.
        /// </summary>
        public void FlowInserted(IDocBiz docBiz, IFlowBiz flowBiz)
        {
            if (docBiz != null)
            {
                flowBiz.RewardReCalc();
            }
            // FlowBizFlowReCalc finds the document through the item's parent, not through the
            // docBiz argument, so an item without a parent document gets no VAT here.
            this.FlowBizFlowReCalc(flowBiz);
            if (docBiz != null)
            {
                this.BizDocReCalc(docBiz, suppressUpdateDebt: false);
            }
        }

        /// <summary>
        /// Clears the item's excl-VAT STAFF discount only when the amount is zero; any other amount
        /// leaves the discount as it is.
        /// </summary>
        private void FlowSetDiscountPriceTotalExclVATSTAFFInternalFromAmount(IFlowBiz flowBiz)
        {
            if (flowBiz.Amount == decimal.Zero)
            {
                flowBiz.DiscountPriceTotalExclVATSTAFFInternal = 0;
            }
        }

        /// <summary>
        /// Inverse of the summing branch of FlowSetPriceTotalExclVATInternal: unit = (total − fee ×
        /// amount + discount) / amount. Example: total 90, discount 10, amount 2 gives 50. A zero
        /// amount yields a zero unit price instead of dividing by zero.
        /// </summary>
        private void FlowSetPriceUnitExclVATInternalFromTotal(IFlowBiz flowBiz)
        {
            //slevy doladi pokud se nepouziji SetPriceTotalExclVAT, SetPriceUnitExclVAT
            flowBiz.PriceUnitExclVATInternal = flowBiz.Amount != decimal.Zero ? (flowBiz.PriceTotalExclVATInternal - (flowBiz.IncludePHEInTotalPrice ? flowBiz.PHEPriceUnitExclVATInternal * flowBiz.Amount : 0) + flowBiz.DiscountPriceTotalExclVAT) / flowBiz.Amount : decimal.Zero;
        }

        /// <summary>
        /// Same inverse on the incl-VAT side, using the incl-VAT fee and discount.
        /// </summary>
        private void FlowSetPriceUnitInclVATInternalFromTotal(IFlowBiz flowBiz)
        {

            flowBiz.PriceUnitInclVATInternal = flowBiz.Amount != decimal.Zero ? (flowBiz.PriceTotalInclVATInternal - (flowBiz.IncludePHEInTotalPrice ? flowBiz.PHEPriceUnitInclVATInternal * flowBiz.Amount : 0) + flowBiz.DiscountPriceTotalInclVAT) / flowBiz.Amount : decimal.Zero;
        }

        /// <summary>
        /// With sum true the total is unit × amount plus the fee when included, minus the excl-VAT
        /// discount. With sum false it is converted from the incl-VAT total, e.g. 121 / 1.21 = 100,
        /// and is skipped when that total equals int.MinValue.
        /// </summary>
        private void FlowSetPriceTotalExclVATInternal(IFlowBiz flowBiz, bool sum)
        {
            //S daní na základ
            //Základ
            if (sum)
            {
                flowBiz.PriceTotalExclVATInternal = flowBiz.PriceUnitExclVATInternal * flowBiz.Amount + (flowBiz.IncludePHEInTotalPrice ? flowBiz.PHEPriceUnitExclVATInternal * flowBiz.Amount : 0) - flowBiz.DiscountPriceTotalExclVAT;
            }
            else if (flowBiz.PriceTotalInclVATInternal != int.MinValue)
            {
                //slevy doladi pokud se nepouziji SetPriceTotalExclVAT, SetPriceUnitExclVAT
                flowBiz.PriceTotalExclVATInternal = flowBiz.PriceTotalInclVATInternal / (Decimal.One + flowBiz.TaxVATRate);
            }
        }

        /// <summary>
        /// Mirror of FlowSetPriceTotalExclVATInternal: with sum true it sums from the incl-VAT unit
        /// price; otherwise it multiplies the excl-VAT total by 1 + rate, unless that total equals
        /// int.MinValue.
        /// </summary>
        private void FlowSetPriceTotalInclVATInternal(IFlowBiz flowBiz, bool sum)
        {
            //Ze základu na s daní
            if (sum)
            {
                flowBiz.PriceTotalInclVATInternal = flowBiz.PriceUnitInclVATInternal * flowBiz.Amount + (flowBiz.IncludePHEInTotalPrice ? flowBiz.PHEPriceUnitInclVATInternal * flowBiz.Amount : 0) - flowBiz.DiscountPriceTotalInclVAT;
            }
            else if (flowBiz.PriceTotalExclVATInternal != int.MinValue)
            {
                //slevy doladi pokud se nepouziji SetPriceTotalExclVAT, SetPriceUnitExclVAT
                flowBiz.PriceTotalInclVATInternal = flowBiz.PriceTotalExclVATInternal * (Decimal.One + flowBiz.TaxVATRate);
            }
        } 

        /// <summary>
        /// Recalculates the parent document with the debt update enabled; an item without a parent
        /// document does nothing.
        /// </summary>
        private void FlowBizDocReCalc(IFlowBiz flowBiz)
        {
            IDocBiz docBiz = null;
            if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
            {
                this.BizDocReCalc(docBiz, suppressUpdateDebt: false);
            }
        }

        /// <summary>
        /// Only items that belong to a document, are counted in its price and calculate VAT get new
        /// VAT values. All others keep their previous VATBase and VATValue, which
        /// BizDocCalcTotalPrice still reads.
        /// </summary>
        private void FlowBizFlowReCalc(IFlowBiz flowBiz)
        {
            IDocBiz docBiz = null;
            if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
            {
                if (flowBiz.IsIncludedInDocPrice && flowBiz.CalcVAT)
                {
                    switch (docBiz.IDVATCalcType)
                    {
                        case 10://Down Side Up
                            this.FlowBizFlowCalcVATDownSideUp(docBiz, flowBiz);
                            break;

                        case 20://Up Side Down
                            this.FlowBizFlowCalcVATUpSideDown(docBiz, flowBiz);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The VAT base is the excl-VAT total converted with the document's tax currency rate and
        /// quantity, and the VAT is base × rate. Example: a converted base of 100 at rate 0.21
        /// gives 21.
        /// </summary>
        private void FlowBizFlowCalcVATDownSideUp(IDocBiz docBiz, IFlowBiz flowBiz)
        {
            flowBiz.VATBase = CurrencyRateCalc.Calculate(flowBiz.PriceTotalExclVAT, docBiz.CurrencyRateTaxRate, docBiz.CurrencyRateTaxQuantity);
            flowBiz.VATValue = flowBiz.VATBase * flowBiz.TaxVATRate;
        }

        private void FlowBizFlowCalcVATUpSideDown(IDocBiz docBiz, IFlowBiz flowBiz)
        {
            // Converts the incl-VAT total first, then splits it: base = converted / (1 + rate),
            // VAT = converted − base. Example: 121 at rate 0.21 gives 100 and 21, which always add
            // back to the converted total.
            decimal flowPriceTotalInclVATConverted = CurrencyRateCalc.Calculate(flowBiz.PriceTotalInclVAT, docBiz.CurrencyRateTaxRate, docBiz.CurrencyRateTaxQuantity);
            flowBiz.VATBase = flowPriceTotalInclVATConverted / (decimal.One + flowBiz.TaxVATRate);
            flowBiz.VATValue = flowPriceTotalInclVATConverted - flowBiz.VATBase;
        }
        #endregion
        #endregion

        #region FlowForDebtPayment
        /// <summary>
        /// The document hook runs first and only when a parent document exists; the payment item's
        /// own hook runs in every case.
        /// </summary>
        public void FlowForDebtPaymentPriceChanged(IFlowForDebtPayment flowForDebtPayment)
        {
            IDocBiz docBiz = null;
            if (flowForDebtPayment.TryGetParent<IDocBiz>(out docBiz))
            {
                docBiz.OnFlowForDebtPaymentChanged();
            }

            flowForDebtPayment.OnPriceChanged();
        }
        #endregion
        #endregion

        #region Bizes collections

        #region Flow

        #region FlowPrice

        /// <summary>
        /// Creates and registers a price record on an item, filling whichever VAT side is passed as
        /// decimal.MinValue. It returns null and adds nothing when the collection has no parent
        /// item or the item has no parent document.
        /// </summary>
        public FlowPrice FlowPriceAddNew(FlowPriceCollection flowPriceCollection, string code, int idPriceListValueDetail = int.MinValue, decimal valueInclVAT = decimal.MinValue, decimal valueExclVAT = decimal.MinValue, decimal listPrice = decimal.MinValue)
        {
            IFlowBiz flowBiz = null;
            if (flowPriceCollection.TryGetParent<IFlowBiz>(out flowBiz))
            {
                IDocBiz docBiz = null;
                if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
                {
                    // A missing incl-VAT value is derived from the excl-VAT value, e.g. 100 at
                    // rate 0.21 gives 121, except for "PriceCostUnit", which gets zero.
                    if (valueInclVAT.Equals(decimal.MinValue))
                    {
                        if (code != "PriceCostUnit")
                        {
                            valueInclVAT = valueExclVAT * (Decimal.One + flowBiz.TaxVATRate);
                        }
                        else
                        {
                            valueInclVAT = decimal.Zero;
                        }
                    }

                    // Checked after the incl-VAT fill, so a missing excl-VAT value is derived from
                    // the given or derived incl-VAT value, except for "PriceReward", which gets
                    // zero.
                    if (valueExclVAT.Equals(decimal.MinValue))
                    {
                        if (code != "PriceReward")
                        {
                            valueExclVAT = valueInclVAT / (Decimal.One + flowBiz.TaxVATRate);
                        }
                        else
                        {
                            valueExclVAT = decimal.Zero;
                        }
                    }

                    FlowPrice flowPrice = FlowPrice.New(flowBiz.ID, code, idPriceListValueDetail, valueInclVAT, valueExclVAT, docBiz.IDCurrency, listPrice);

                    // The record is registered both in the lookup keyed by its code and in the
                    // collection itself, so the two stay in step.
                    flowPriceCollection.FlowPriceDictionary.Add(flowPrice.FlowPriceCode, flowPrice);
                    ((Collection<FlowPrice>)flowPriceCollection).Add(flowPrice);

                    // Adding any discount record updates the item at once. For
                    // "DiscountPriceTotalSHARE" the document is not recalculated, since share
                    // discounts are the values the document's own spreading writes.
                    if (flowPrice.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                    {
                        flowBiz.OnDiscountChanged();
                        this.FlowTotalPriceReCalc(flowBiz, !flowPrice.FlowPriceCode.Equals("DiscountPriceTotalSHARE"));
                    }

                    return flowPrice;
                }
            }
            return null;
        }

        public void FlowPriceValueInclVATChanged(FlowPrice flowPrice)
        {
            // Only unit price, discount and fee records react; any other code changes nothing
            // else.
            if (flowPrice.FlowPriceCode.Equals("PriceUnit") || flowPrice.FlowPriceCode.StartsWith("DiscountPriceTotal") || flowPrice.FlowPriceCode.StartsWith("FeePriceUnit"))
            {
                FlowPriceCollection flowPriceCollection = null;
                if (flowPrice.TryGetParent<FlowPriceCollection>(out flowPriceCollection))
                {
                    IFlowBiz flowBiz = null;
                    if (flowPriceCollection.TryGetParent<IFlowBiz>(out flowBiz))
                    {
                        this.FlowPriceSetValueExclVATInternal(flowBiz, flowPrice);

                        if (flowPrice.IsDiscount)
                        {
                            // Rate = discount / (unit price × amount) × 100, e.g. 10 / (50 × 2) ×
                            // 100 = 10. It falls back to zero when there is no PriceUnit record,
                            // its incl-VAT value is zero or the amount is zero.
                            if (flowPriceCollection.FlowPriceExists("PriceUnit") && flowPriceCollection["PriceUnit"].ValueInclVAT != decimal.Zero && flowBiz.Amount != decimal.Zero)
                            {
                                flowPrice.DiscountRateInternal = flowPrice.ValueInclVATInternal / (flowPriceCollection["PriceUnit"].ValueInclVAT * flowBiz.Amount) * 100;
                            }
                            else
                            {
                                flowPrice.DiscountRateInternal = decimal.Zero;
                            }
                        }

                        //Na změnu slevů, dává přepočtení položky a dokladu
                        if (flowPrice.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                        {
                            flowBiz.OnDiscountChanged();
                            this.FlowTotalPriceReCalc(flowBiz, !flowPrice.FlowPriceCode.Equals("DiscountPriceTotalSHARE"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of FlowPriceValueInclVATChanged: the incl-VAT value is derived from the edited
        /// excl-VAT value, and the rate is computed on excl-VAT figures.
        /// </summary>
        public void FlowPriceValueExclVATChanged(FlowPrice flowPrice)
        {
            if (flowPrice.FlowPriceCode.Equals("PriceUnit") || flowPrice.FlowPriceCode.StartsWith("DiscountPriceTotal") || flowPrice.FlowPriceCode.StartsWith("FeePriceUnit"))
            {
                FlowPriceCollection flowPriceCollection = null;
                if (flowPrice.TryGetParent<FlowPriceCollection>(out flowPriceCollection))
                {
                    IFlowBiz flowBiz = null;
                    if (flowPriceCollection.TryGetParent<IFlowBiz>(out flowBiz))
                    {
                        this.FlowPriceSetValueInclVATInternal(flowBiz, flowPrice);

                        if (flowPrice.IsDiscount)
                        {
                            // Same zero fallbacks as the incl-VAT handler, applied to the excl-VAT
                            // unit price.
                            if (flowPriceCollection.FlowPriceExists("PriceUnit") && flowPriceCollection["PriceUnit"].ValueExclVAT != decimal.Zero && flowBiz.Amount != decimal.Zero)
                            {
                                flowPrice.DiscountRateInternal = flowPrice.ValueExclVATInternal / (flowPriceCollection["PriceUnit"].ValueExclVAT * flowBiz.Amount) * 100;
                            }
                            else
                            {
                                flowPrice.DiscountRateInternal = decimal.Zero;
                            }
                        }

                        //Na změnu slevů, dává přepočtení položky a dokladu
                        if (flowPrice.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                        {
                            flowBiz.OnDiscountChanged();
                            this.FlowTotalPriceReCalc(flowBiz, !flowPrice.FlowPriceCode.Equals("DiscountPriceTotalSHARE"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns an edited discount rate into values on the side the calc type treats as the
        /// source, then converts the other side. Unlike the value handlers, it needs a parent
        /// document to know the calc type.
        /// </summary>
        public void FlowPriceDiscountRateChanged(FlowPrice flowPrice)
        {
            if (flowPrice.FlowPriceCode.Equals("PriceUnit") || flowPrice.FlowPriceCode.StartsWith("DiscountPriceTotal") || flowPrice.FlowPriceCode.StartsWith("FeePriceUnit"))
            {
                FlowPriceCollection flowPriceCollection = null;
                if (flowPrice.TryGetParent<FlowPriceCollection>(out flowPriceCollection))
                {
                    IFlowBiz flowBiz = null;
                    if (flowPriceCollection.TryGetParent<IFlowBiz>(out flowBiz))
                    {
                        IDocBiz docBiz = null;
                        if (flowBiz.TryGetParent<IDocBiz>(out docBiz))
                        {
                            // Without a PriceUnit record the values stay as they are, but a
                            // discount record still triggers the item recalculation below.
                            if (flowPriceCollection.FlowPriceExists("PriceUnit"))
                            {
                                switch (docBiz.IDVATCalcType)
                                {
                                    case 10://Down Side Up
                                        // Example: unit 50 × amount 2 / 100 × rate 10 = 10
                                        // excl-VAT, then 12.10 incl-VAT at rate 0.21.
                                        flowPrice.ValueExclVATInternal = flowPriceCollection["PriceUnit"].ValueExclVAT * flowBiz.Amount / 100 * flowPrice.DiscountRate;
                                        this.FlowPriceSetValueInclVATInternal(flowBiz, flowPrice);
                                        break;

                                    case 20://Up Side Down
                                        // Same formula on the incl-VAT unit price, with the
                                        // excl-VAT value then divided out by 1 + rate.
                                        flowPrice.ValueInclVATInternal = flowPriceCollection["PriceUnit"].ValueInclVAT * flowBiz.Amount / 100 * flowPrice.DiscountRate;
                                        this.FlowPriceSetValueExclVATInternal(flowBiz, flowPrice);
                                        break;
                                }
                            }

                            //Na změnu slevů, dává přepočtení položky a dokladu
                            if (flowPrice.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                            {
                                flowBiz.OnDiscountChanged();
                                this.FlowTotalPriceReCalc(flowBiz, !flowPrice.FlowPriceCode.Equals("DiscountPriceTotalSHARE"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Excl-VAT = incl-VAT / (1 + item rate), e.g. 121 at 0.21 gives 100. Used by the handlers
        /// above when the incl-VAT side is the edited or derived one.
        /// </summary>
        public void FlowPriceSetValueExclVATInternal(IFlowBiz flowBiz, FlowPrice flowPrice)
        {
            flowPrice.ValueExclVATInternal = flowPrice.ValueInclVATInternal / (Decimal.One + flowBiz.TaxVATRate);
        }

        /// <summary>
        /// Incl-VAT = excl-VAT × (1 + item rate); the counterpart of
        /// FlowPriceSetValueExclVATInternal, using the item's current TaxVATRate.
        /// </summary>
        public void FlowPriceSetValueInclVATInternal(IFlowBiz flowBiz, FlowPrice flowPrice)
        {
            flowPrice.ValueInclVATInternal = flowPrice.ValueExclVATInternal * (Decimal.One + flowBiz.TaxVATRate);
        }

        #endregion

        #endregion

        #endregion
    }
}
