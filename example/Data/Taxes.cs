using System;
using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>Taxes (dial TaxDialX), tax rules and currency rates.</summary>
        static partial void FillTaxes(MemoryDatabase db)
        {
            // VAT rates (RateValueFlag 1; the base rate's code is BASE + country code) with their dated values, and an environmental fee per tyre (RateValueFlag 2).
            Row(db, "Dial", ("Code", "TaxDialX"), ("BOType", "VELVITO.Library.Tax.TaxDial"));
            Row(db, "TaxDialX", ("ID", 1), ("Code", "BASECZ"), ("Name", "VAT 21 %"), ("IDTaxType", 1), ("IDTaxBizType", 10), ("IDCountry", 53),
                ("RateValueFlag", 1), ("ValidRate", 0.21m),
                ("TaxValues", "<Values><Value IDTaxValue=\"1\" ValidFrom=\"2010-01-01T00:00:00\" ValidTill=\"2013-01-01T00:00:00\" Rate=\"0.20\" Value=\"0\"/>"
                    + "<Value IDTaxValue=\"2\" ValidFrom=\"2013-01-01T00:00:00\" ValidTill=\"9999-12-31T00:00:00\" Rate=\"0.21\" Value=\"0\"/></Values>"));
            Row(db, "TaxDialX", ("ID", 2), ("Code", "REDUCEDCZ"), ("Name", "VAT 12 %"), ("IDTaxType", 1), ("IDTaxBizType", 10), ("IDCountry", 53),
                ("RateValueFlag", 1), ("ValidRate", 0.12m),
                ("TaxValues", "<Values><Value IDTaxValue=\"3\" ValidFrom=\"2024-01-01T00:00:00\" ValidTill=\"9999-12-31T00:00:00\" Rate=\"0.12\" Value=\"0\"/></Values>"));
            Row(db, "TaxDialX", ("ID", 3), ("Code", "BASESK"), ("Name", "DPH 23 %"), ("IDTaxType", 1), ("IDTaxBizType", 10), ("IDCountry", 185),
                ("RateValueFlag", 1), ("ValidRate", 0.23m));
            Row(db, "TaxDialX", ("ID", 10), ("Code", "PHETYRE"), ("Name", "Tyre recycling fee"), ("IDTaxType", 2), ("IDTaxBizType", 10), ("IDCountry", 53),
                ("RateValueFlag", 2), ("ValidValue", 25m));

            // Tax rules (pTaxRule_ID_S): the owner's domestic sale (tax business type 10) and its sale in OSS mode (30),
            // taxed in EUR; the rules hold for every partner.
            Row(db, "TaxRule", ("IDTaxRule", 1), ("IDOwner", IDOwner), ("IDTaxBizType", 10), ("IDCurrencyTax", 1), ("OSSMode", false));
            Row(db, "TaxRule", ("IDTaxRule", 2), ("IDOwner", IDOwner), ("IDTaxBizType", 30), ("IDCurrencyTax", 2), ("OSSMode", true));

            // Currency rates of the owner for the sale compute role (20): a value is divided by Rate and multiplied by
            // Quantity, so CZK -> EUR is 25 CZK for 1 EUR and EUR -> CZK is 4 EUR for 100 CZK.
            Row(db, "CurrencyRateCalc", ("IDCurrencyRate", 1), ("IDOwner", IDOwner), ("IDCurrencyComputeRole", 20), ("IDCurrencyFrom", 1), ("IDCurrencyTo", 2),
                ("Rate", 25m), ("Quantity", (short)1));
            Row(db, "CurrencyRateCalc", ("IDCurrencyRate", 2), ("IDOwner", IDOwner), ("IDCurrencyComputeRole", 20), ("IDCurrencyFrom", 2), ("IDCurrencyTo", 1),
                ("Rate", 4m), ("Quantity", (short)100));
            // The same rates for the tax compute role (30), which converts a document's currency into its tax currency.
            Row(db, "CurrencyRateCalc", ("IDCurrencyRate", 3), ("IDOwner", IDOwner), ("IDCurrencyComputeRole", 30), ("IDCurrencyFrom", 1), ("IDCurrencyTo", 2),
                ("Rate", 25m), ("Quantity", (short)1));
            Row(db, "CurrencyRateCalc", ("IDCurrencyRate", 4), ("IDOwner", IDOwner), ("IDCurrencyComputeRole", 30), ("IDCurrencyFrom", 2), ("IDCurrencyTo", 1),
                ("Rate", 4m), ("Quantity", (short)100));
        }
    }
}
