using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>Reference data of the sales documents: document types, code lists and rates they read.</summary>
        static partial void FillDocuments(MemoryDatabase db)
        {
            // The signed-in user's owner company, branch and user are one contact (1): the documents' supplier and seller.
            Row(db, "Contact", ("IDContact", IDOwner), ("IDCountry", 53), ("Name", "VELVITO s.r.o."), ("Street", "Hlavni"), ("HouseNum", "1"),
                ("City", "Praha"), ("Zip", "11000"));
            Row(db, "ContactCompany", ("IDContact", IDOwner), ("NumID", "12345678"), ("NumTax", "CZ12345678"));

            // The owner's tax rule for domestic sale (tax business type 10), taxed in CZK (pTaxRule_ID_S).
            Row(db, "TaxRule", ("IDTaxRule", 1), ("IDOwner", IDOwner), ("IDTaxBizType", 10), ("IDCurrencyTax", 1), ("OSSMode", false));

            // Reasons for cancelling a document; a new document has none (0).
            Row(db, "Dial", ("Code", "DocCancelReasonTypeX"), ("BOType", "VELVITO.Library.Doc.DocCancelReasonType"));
            foreach (var (id, code) in new[] { (0, "NONE"), (10, "CUSTOMER"), (90, "OTHER") })
                Row(db, "DocCancelReasonTypeX", ("ID", id), ("Code", code), ("Name", code));

            // What the document browser shows: document types, states, the branch and the user.
            Row(db, "Dial", ("Code", "ObjectTypeX"), ("BOType", "VELVITO.Library.Core.ObjectType"));
            foreach (var (id, code) in new[] { (10003, "DISPOUT"), (10010, "INVOICE"), (10011, "SIMPLEINVOICE"), (10013, "ORDEROUT"), (10036, "ORDEROUTADVANCE") })
                Row(db, "ObjectTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (-1, "DELETED"), (0, "OPENED"), (1, "CLOSED") })
                Row(db, "StateX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "ContactBranchDialX", ("ID", IDBranch), ("Code", "PRAHA"), ("Name", "Praha"));
            Row(db, "ContactUserDialX", ("ID", IDUser), ("Code", "SELLER"), ("Name", "Seller"));

            // Contact object types (DocContactRole reads the ID by the contact's type code) and the anonymous customer (contact 4).
            foreach (var (id, code) in new[] { (1001, "COMPANY"), (1003, "PERSON"), (1006, "BRANCH"), (1007, "USER") })
                Row(db, "ObjectContactTypeX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "Dial", ("Code", "PartnerAnonymousX"), ("BOType", "VELVITO.Library.Contact.PartnerAnonymous"));
            Row(db, "PartnerAnonymousX", ("ID", 4), ("Code", "ANONYMOUS"), ("Name", "Anonymous customer"), ("ContactTypeCode", "PERSON"),
                ("IDCountry", 53), ("IDPartner", 40), ("IDCurrency", 1), ("IDPaymentType", 10), ("OneTimeDelivery", true), ("Credit", 0m),
                ("IDPayType", 1), ("IDCountryOwner", 53));

            // What the database knows of an item for a new document line (pFlowItemData_S): two tyres at 21 % VAT and a valve at
            // 12 %, sold by the piece, with no line ID yet and no recycling fee (NULL columns).
            foreach (var (id, code, name, vat) in new[] { (9001, "T-205-55-16", "Tyre 205/55 R16", 21), (9002, "T-225-45-17", "Tyre 225/45 R17", 21), (9003, "W-VALVE", "Valve", 12) })
                Row(db, "FlowItemData", ("IDItem", id), ("ItemCode", code), ("ItemName", name), ("ItemIDObjectType", 2001), ("IDObjectType", 20010),
                    ("IDUnit", 1), ("UnitName", "pcs"), ("IndivisibleAmount", 1m), ("IDTaxVAT", vat), ("TaxVATRate", vat / 100m), ("IDState", 0),
                    ("ID", null), ("IDFlowParent", null), ("IDFlowStore", null), ("IDFlowOrderIn", null), ("IDFlowAccessoryParent", null),
                    ("IDAttribute", null), ("IDStoreShift", null), ("IDVATReverseChargeType", null), ("IDTaxPHE", null), ("TaxPHEValue", null));

            // Document price lines: the total (1040, rounded by role 2020; cash in CZK to whole crowns), its rounding (1050) and
            // the document discounts (1060 + discount type code).
            Row(db, "Dial", ("Code", "DocPriceTypeX"), ("BOType", "VELVITO.Library.Doc.DocPriceTypeCollection"));
            Row(db, "DocPriceTypeX", ("ID", 1040), ("Code", "PriceTotal"), ("Name", "Total"), ("IDPriceRole", 10), ("IDPriceRoundRoleInclVAT", 2020));
            Row(db, "DocPriceTypeX", ("ID", 1050), ("Code", "PriceTotalRound"), ("Name", "Rounding"), ("IDPriceRole", 10));
            Row(db, "DocPriceTypeX", ("ID", 1060), ("Code", "DiscountPriceTotal"), ("Name", "Discount"), ("IDPriceRole", 20));
            foreach (var (id, code) in new[] { (10, "STAFF"), (20, "ADDCOSTS"), (30, "PARTNER"), (40, "PAYMENT"), (50, "SUM") })
                Row(db, "DocDiscountTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (0, "NONE"), (1, "TRANSFER"), (2, "CASH"), (3, "CARD") })
                Row(db, "PayTypeX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "Dial", ("Code", "PaymentTypeX"), ("BOType", "VELVITO.Library.Common.PaymentTypeDial"));
            foreach (var (id, days) in new[] { (10, 0), (14, 14) })
                Row(db, "PaymentTypeX", ("ID", id), ("Code", "D" + days), ("Name", days + " days"), ("Days", days), ("IDState", 1));

            // Line price kinds: unit and total price, reward, fees by tax type (PHE) and discounts by discount type.
            Row(db, "Dial", ("Code", "FlowPriceTypeX"), ("BOType", "VELVITO.Library.Doc.FlowPriceTypeCollection"));
            foreach (var (id, code, role) in new[] { (2010, "PriceUnit", 10), (2020, "PriceTotal", 10), (2030, "PriceReward", 10), (2040, "FeePriceUnit", 1), (2050, "DiscountPriceTotal", 20) })
                Row(db, "FlowPriceTypeX", ("ID", id), ("Code", code), ("Name", code), ("IDPriceRole", role));
            foreach (var (id, code) in new[] { (10, "STAFF"), (20, "ADDITIONAL"), (30, "SHARE") })
                Row(db, "FlowDiscountTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (1, "DPH"), (2, "PHE") })
                Row(db, "TaxTypeX", ("ID", id), ("Code", code), ("Name", code));

            // Price rounding in CZK: document totals (2020), rounding differences (1011) and VAT base/value (3011/3010) to cents.
            Row(db, "Dial", ("Code", "PriceRoundValueX"), ("BOType", "VELVITO.Library.Common.PriceRoundDial"));
            foreach (var (id, role) in new[] { (1, 2020), (2, 1011), (3, 3010), (4, 3011) })
                Row(db, "PriceRoundValueX", ("ID", id), ("IDCurrency", 1), ("IDPriceRoundRole", role), ("IDRoundMethod", 10),
                    ("PriceFrom", -1000000000m), ("PriceTo", 1000000000m), ("ResultExpr", "0,01"), ("Sort", 1));

            // Prices are searched in the scope of the branch's owner (no price list is needed: the lines are priced by hand).
            Row(db, "Dial", ("Code", "PriceSearchScopeBranchDialX"), ("BOType", "VELVITO.Library.PriceList.PriceSearchScopeBranchDial"));
            Row(db, "PriceSearchScopeBranchDialX", ("ID", 1), ("IDContactBranch", IDBranch), ("IDContact", IDOwner), ("ContactWeight", 1));

            // The items in the sales store (pOrderOutItemData_S).
            Row(db, "OrderOutItemData", ("IDItem", 9001), ("IDStore", 11), ("StoreAmount", 40m));
            Row(db, "OrderOutItemData", ("IDItem", 9002), ("IDStore", 11), ("StoreAmount", 12m));
            Row(db, "OrderOutItemData", ("IDItem", 9003), ("IDStore", 11), ("StoreAmount", 100m));

            // VAT rates of the Czech Republic (the base rate's code is BASE + country code), valid throughout.
            Row(db, "Dial", ("Code", "TaxDialX"), ("BOType", "VELVITO.Library.Tax.TaxDial"));
            foreach (var (id, code, rate) in new[] { (21, "BASECZ", 0.21m), (12, "REDUCEDCZ", 0.12m) })
                Row(db, "TaxDialX", ("ID", id), ("Code", code), ("Name", code), ("IDTaxType", 1), ("IDCountry", 53), ("RateValueFlag", 1), ("ValidRate", rate),
                    ("TaxValues", $"<Values><Value IDTaxValue=\"{id}\" ValidFrom=\"2000-01-01T00:00:00\" ValidTill=\"2100-01-01T00:00:00\" Rate=\"{rate}\" Value=\"0\" /></Values>"));

            // A company customer (contact 5001) with its terms (credit 10 000 CZK), its account as the database sums it (debts
            // of 3 000 CZK and 20 EUR, 1 000 CZK of it overdue) and the EUR rate for sales (25 CZK a euro).
            Row(db, "Contact", ("IDContact", 5001), ("IDCountry", 53), ("Name", "Pneu Servis s.r.o."), ("City", "Brno"), ("Zip", "60200"));
            Row(db, "ContactCompany", ("IDContact", 5001), ("NumID", "87654321"), ("NumTax", "CZ87654321"));
            Row(db, "ContactType", ("IDContact", 5001), ("Code", "COMPANY"));
            Row(db, "PartnerBizCond", ("IDContact", 5001), ("IDOwner", IDOwner), ("IDCurrency", 1), ("IDPaymentType", 14), ("OneTimeDelivery", false),
                ("Credit", 10000m), ("IDPayType", 1), ("IDCountry", 53), ("IDOrderingType", 1), ("MarkAsNew", true));
            Row(db, "DocBizCondCustomer", ("IDContact", 5001), ("IDOwner", IDOwner),
                ("DebtTable", "<Rows><Row><IDCurrency>1</IDCurrency><Price>3000</Price></Row><Row><IDCurrency>2</IDCurrency><Price>20</Price></Row></Rows>"),
                ("DebtOverdueTable", "<Rows><Row><IDCurrency>1</IDCurrency><Price>1000</Price></Row></Rows>"));
            Row(db, "CurrencyRateCalc", ("IDCurrencyRate", 1), ("IDOwner", IDOwner), ("IDCurrencyComputeRole", 20), ("IDCurrencyFrom", 2), ("IDCurrencyTo", 1),
                ("Rate", 0.04m), ("Quantity", (short)1));

            // The branch's sales store (store role 10, the default one).
            Row(db, "Dial", ("Code", "StoreInfoDialX"), ("BOType", "VELVITO.Library.Store.StoreInfoDial"));
            Row(db, "StoreInfoDialX", ("ID", 11), ("Code", "S11"), ("Name", "Sales store"), ("IDBranch", IDBranch), ("IDStoreRole", 10),
                ("IDStoreEval", 1), ("IDCurrency", 1), ("IsDefault", true), ("IDStock", 1), ("StockCode", "MAIN"), ("StockName", "Main stock"));

            // Document dates (the code reads them by ID and by these codes), numbers, texts and contact roles.
            foreach (var (id, code) in new[] { (10010, "VATDATE"), (10020, "DOCDATE"), (10030, "PAYDATE"), (10040, "VALIDITYDATE"), (10050, "DELIVERYDATE") })
                Row(db, "DocDateTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (10010, "DOC"), (10020, "ORDER"), (10060, "CUSTOMERORDER"), (10080, "CONTRACT"), (10100, "VARSYMBOL") })
                Row(db, "DocNumberTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (10010, "NOTE"), (10020, "NOTEINTERNAL"), (10030, "DATA") })
                Row(db, "DocTextTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (3010, "CUSTOMER"), (3020, "SUPPLIER"), (3050, "SELLER"), (3060, "WEBSHOP") })
                Row(db, "DocContactRoleTypeX", ("ID", id), ("Code", code), ("Name", code));
        }
    }
}
