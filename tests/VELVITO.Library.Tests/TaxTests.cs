/*
 * Checks currency conversion and tax lookups against the rates, tax dials and tax rules Host.Start
 * makes available. CurrencyRateCalc is used both as a loaded rate object and through overloads
 * that convert one amount or a list and report a missing rate by Issues, by exception or by
 * returning the amount unchanged. TaxDial and TaxRuleIDSelect are checked by tax ID, code, date
 * and business type. The Task alias keeps the async return type apart from the domain Task type of
 * VELVITO.Library.Common.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX;
using VELVITO.Example;
using VELVITO.Library.Common;
using VELVITO.Library.Tax;
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace VELVITO.Library.Tests
{
    public class TaxTests
    {
        /// <summary>
        /// A fixed date rather than DateTime.Today keeps lookups of date-valid rates and rules
        /// repeatable.
        /// </summary>
        private static readonly DateTime Today = new DateTime(2026, 12, 13);

        public TaxTests() => Host.Start();

        // TX-1: currency conversion.

        [Fact]
        public async Task AmountsAreConvertedAtTheOwnersRate()
        {
            CurrencyRateCalc rate = CurrencyRateCalc.Execute(20, 1, 2, Today);
            Assert.Equal((25m, (short)1, 1), (rate.Rate, rate.Quantity, rate.IDCurrencyRate));
            // A rate of 25 per quantity 1 turns 250 into 10; the list overload converts 100 and
            // 1000 to 4 and 40 the same way.
            Assert.Equal(10m, rate.Calculate(250m));

            Assert.Equal(250m, (await CurrencyRateCalc.ExecuteAsync(20, 2, 1, Today)).Calculate(10m));
            Assert.Equal(new List<decimal> { 4m, 40m }, CurrencyRateCalc.Execute(20, 1, 2, Today, new List<decimal> { 100m, 1000m }, out Issues issues));
            Assert.Equal(Issues.None, issues);
            // The other direction uses rate 4 per 100 units, so 100 becomes 100 × 100 ÷ 4 = 2500.
            Assert.Equal(2500m, CurrencyRateCalc.Execute(20, 2, 1, Today, 100m, "no rate", out int idCurrencyRate, out decimal currencyRate, out int quantity));
            Assert.Equal((2, 4m, 100), (idCurrencyRate, currencyRate, quantity));
        }

        [Fact]
        public void SameCurrencyNeedsNoRate()
        {
            Assert.Equal(100m, CurrencyRateCalc.Execute(20, 1, 1, Today, 100m, "no rate", out int idCurrencyRate, out decimal rate, out int quantity));
            // Nothing is looked up: the amount passes through with rate 1, quantity 1 and an unset
            // rate ID, while the overload returning a rate object throws.
            Assert.Equal((int.MinValue, 1m, 1), (idCurrencyRate, rate, quantity));
            Assert.Throws<InvalidOperationException>(() => CurrencyRateCalc.Execute(20, 1, 1, Today));
        }

        [Fact]
        public void MissingRateIsReported()
        {
            // No rate of the purchase compute role (10) is stored.
            Assert.Equal(Issues.CurrencyRateNotFound, CurrencyRateCalc.Execute(10, 1, 2, Today).Issues);
            // Without a rate, the Issues overload returns the amount unchanged; the overload
            // taking a message throws AvalancheException carrying that message.
            Assert.Equal(100m, CurrencyRateCalc.Execute(10, 1, 2, Today, 100m, out Issues issues));
            Assert.Equal(Issues.CurrencyRateNotFound, issues);
            var error = Assert.Throws<AvalancheException>(() => CurrencyRateCalc.Execute(10, 1, 2, Today, 100m, "No CZK/EUR rate.", out _, out _, out _));
            Assert.Equal("No CZK/EUR rate.", error.Message);
        }

        [Fact]
        public void RateIsAppliedPerQuantity()
        {
            Assert.Equal(5000m, CurrencyRateCalc.Calculate(250m, 5m, 100m));
            // The values fit amount × quantity ÷ rate: 250 × 100 ÷ 5 = 5000; with decimal.MinValue
            // in place of 5 the amount comes back unchanged.
            Assert.Equal(250m, CurrencyRateCalc.Calculate(250m, decimal.MinValue, 100m));
        }

        // TX-2: taxes and tax rules.

        [Fact]
        public void VATAndFeesAreAddedAndRemoved()
        {
            // Tax 1 adds 21 %, so 100 becomes 121.
            Assert.Equal(121m, TaxDial.AddDPH(1, 100m, 1));
            // 121 * round(0.21 / 1.21, 4) = 21.0056 -> 21.01 of VAT, so 99.99 remains.
            Assert.Equal(99.99m, TaxDial.RemDPH(1, 121m, 1));
            Assert.Equal(125m, TaxDial.AddPHE(1, 100m, 10));
            Assert.Equal(130.25m, TaxDial.AddPHE(1, 100m, 10, 1));
            Assert.Equal(109.59m, TaxDial.RemPHE(1, 130.25m, 10, 1));
            // Tax 1 is a DPH tax and tax 10 a PHE tax, and neither is also the other kind.
            Assert.Equal((true, false, false, true), (TaxDial.IsDPH(1), TaxDial.IsPHE(1), TaxDial.IsDPH(10), TaxDial.IsPHE(10)));
        }

        [Fact]
        public void UnknownTaxIsRefused()
        {
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => TaxDial.AddDPH(1, 100m, 99));
            Assert.Contains(BRATEREX.Library.Properties.Resources.TaxDial_NotFoundException, error.Message);
        }

        [Fact]
        public void RateValidOnADateIsPicked()
        {
            TaxDialEntry vat = TaxDial.Get("TaxDialX").Single(t => t.Code == "BASECZ");
            Assert.Equal(0.20m, vat.GetValidRate(new DateTime(2012, 12, 31)));
            Assert.Equal(0.21m, vat.GetValidRate(new DateTime(2013, 1, 1)));
            // GetValidRate picks the rate valid on the date and returns decimal.MinValue for a
            // date no entry covers.
            Assert.Equal(decimal.MinValue, vat.GetValidRate(new DateTime(2009, 1, 1)));
        }

        [Fact]
        public async Task TaxRuleIsFoundForTheOwnersBusinessType()
        {
            TaxRuleIDSelect sale = TaxRuleIDSelect.Execute(Host.IDOwner, 10, Today, int.MinValue);
            // Business type 10 gives rule 1 in tax currency 1 without OSS; type 30 with last
            // argument 4 gives rule 2 in OSS mode.
            Assert.Equal((1, 1, false), (sale.IDTaxRule, sale.IDCurrencyTax, sale.OSSMode));
            TaxRuleIDSelect oss = await TaxRuleIDSelect.ExecuteAsync(Host.IDOwner, 30, Today, 4);
            Assert.Equal((2, 2, true), (oss.IDTaxRule, oss.IDCurrencyTax, oss.OSSMode));
        }

        [Fact]
        public void MissingTaxRuleIsReported()
        {
            // An unknown business type throws AvalancheException whose message is the not-found
            // resource text.
            var error = Assert.Throws<AvalancheException>(() => TaxRuleIDSelect.Execute(Host.IDOwner, 99, Today, int.MinValue));
            Assert.Equal(BRATEREX.Library.Properties.Resources.TaxRuleIDSelect_IDTaxRuleNotFound, error.Message);
        }
    }
}
