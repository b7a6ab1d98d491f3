using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Reference data of the sales documents: the code lists, items, store and customer they read. The shared rows they
        /// also read are their owners' (rounding and payment types Common.cs's, taxes, tax rules and rates Taxes.cs's, the
        /// anonymous partner Partners.cs's, the owner company (contact 1: the documents' supplier and seller) Contacts.cs's).
        /// </summary>
        static partial void FillDocuments(MemoryDatabase db)
        {
            foreach (var (code, type) in new[]
            {
                ("DocCancelReasonTypeX", "VELVITO.Library.Doc.DocCancelReasonType"), ("DocPriceTypeX", "VELVITO.Library.Doc.DocPriceTypeCollection"),
                ("FlowPriceTypeX", "VELVITO.Library.Doc.FlowPriceTypeCollection"),
            })
            {
                Row(db, "Dial", ("Code", code), ("BOType", type));
            }

            // Document dates (read by ID and by these codes), numbers, texts, contact roles, cancel reasons (a new document
            // has none, 0) and the contact object types a role's contact is read by (company and person are Contacts.cs's).
            foreach (var (id, code) in new[] { (10010, "VATDATE"), (10020, "DOCDATE"), (10030, "PAYDATE"), (10040, "VALIDITYDATE"), (10050, "DELIVERYDATE") })
                Row(db, "DocDateTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (10010, "DOC"), (10020, "ORDER"), (10060, "CUSTOMERORDER"), (10080, "CONTRACT"), (10100, "VARSYMBOL") })
                Row(db, "DocNumberTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (10010, "NOTE"), (10020, "NOTEINTERNAL"), (10030, "DATA") })
                Row(db, "DocTextTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (3010, "CUSTOMER"), (3020, "SUPPLIER"), (3050, "SELLER"), (3060, "WEBSHOP") })
                Row(db, "DocContactRoleTypeX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "DocCancelReasonTypeX", ("ID", 0), ("Code", "NONE"), ("Name", "None"));
            Row(db, "DocCancelReasonTypeX", ("ID", 1), ("Code", "RETURN"), ("Name", "Goods returned"), ("IDDocTypeList", "<List><IDDocType>10</IDDocType><IDDocType>20</IDDocType></List>"));
            Row(db, "DocCancelReasonTypeX", ("ID", 2), ("Code", "OTHER"), ("Name", "Other"), ("IDDocTypeList", "<List><IDDocType>20</IDDocType></List>"));
            foreach (var (id, code) in new[] { (1006, "BRANCH"), (1007, "USER") })
                Row(db, "ObjectContactTypeX", ("ID", id), ("Code", code), ("Name", code));

            // What the document browser shows: document types, states, the branch and the user.
            foreach (var (id, code) in new[] { (10003, "DISPOUT"), (10010, "INVOICE"), (10011, "SIMPLEINVOICE"), (10013, "ORDEROUT"), (10036, "ORDEROUTADVANCE") })
                Row(db, "ObjectTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (-1, "DELETED"), (0, "OPENED"), (1, "CLOSED") })
                Row(db, "StateX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "ContactBranchDialX", ("ID", IDBranch), ("Code", "PRAHA"), ("Name", "Praha"));
            Row(db, "ContactUserDialX", ("ID", IDUser), ("Code", "SELLER"), ("Name", "Seller"));

            // Pay types: the anonymous customer (Partners.cs) pays by transfer (pay type 1) in cash terms (payment type 1).
            foreach (var (id, code) in new[] { (0, "NONE"), (1, "TRANSFER"), (2, "CASH"), (3, "CARD") })
                Row(db, "PayTypeX", ("ID", id), ("Code", code), ("Name", code));

            // Document price lines: the total (1040, rounded by role 2020; cash in CZK to whole crowns), its rounding (1050) and
            // the document discounts (1060 + discount type code); line prices: unit and total price, reward, fees by tax type
            // (PHE) and discounts by discount type.
            Row(db, "DocPriceTypeX", ("ID", 1040), ("Code", "PriceTotal"), ("Name", "Total"), ("IDPriceRole", 10), ("IDPriceRoundRoleInclVAT", 2020));
            Row(db, "DocPriceTypeX", ("ID", 1050), ("Code", "PriceTotalRound"), ("Name", "Rounding"), ("IDPriceRole", 10));
            Row(db, "DocPriceTypeX", ("ID", 1060), ("Code", "DiscountPriceTotal"), ("Name", "Discount"), ("IDPriceRole", 20));
            foreach (var (id, code) in new[] { (10, "STAFF"), (20, "ADDCOSTS"), (30, "PARTNER"), (40, "PAYMENT"), (50, "SUM") })
                Row(db, "DocDiscountTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code, role) in new[] { (2010, "PriceUnit", 10), (2020, "PriceTotal", 10), (2030, "PriceReward", 10), (2040, "FeePriceUnit", 1), (2050, "DiscountPriceTotal", 20) })
                Row(db, "FlowPriceTypeX", ("ID", id), ("Code", code), ("Name", code), ("IDPriceRole", role));
            foreach (var (id, code) in new[] { (10, "STAFF"), (20, "ADDITIONAL"), (30, "SHARE") })
                Row(db, "FlowDiscountTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (1, "DPH"), (2, "PHE") })
                Row(db, "TaxTypeX", ("ID", id), ("Code", code), ("Name", code));

            // What the database knows of an item for a new document line (pFlowItemData_S): two tyres at 21 % VAT and a valve at
            // 12 %, sold by the piece, with no line ID yet and no recycling fee (NULL columns); and their stock in the branch's
            // sales store (pOrderOutItemData_S), the store of role 10 whose prices are searched in the owner's scope.
            foreach (var (id, code, name, vat, stock) in new[] { (9001, "T-205-55-16", "Tyre 205/55 R16", 1, 40m), (9002, "T-225-45-17", "Tyre 225/45 R17", 1, 12m), (9003, "W-VALVE", "Valve", 2, 100m) })
            {
                Row(db, "FlowItemData", ("IDItem", id), ("ItemCode", code), ("ItemName", name), ("ItemIDObjectType", 2001), ("IDObjectType", 20010),
                    ("IDUnit", 1), ("UnitName", "pcs"), ("IndivisibleAmount", 1m), ("IDTaxVAT", vat), ("TaxVATRate", vat == 1 ? 0.21m : 0.12m), ("IDState", 0),
                    ("ID", null), ("IDFlowParent", null), ("IDFlowStore", null), ("IDFlowOrderIn", null), ("IDFlowAccessoryParent", null),
                    ("IDAttribute", null), ("IDStoreShift", null), ("IDVATReverseChargeType", null), ("IDTaxPHE", null), ("TaxPHEValue", null));
                Row(db, "OrderOutItemData", ("IDItem", id), ("IDStore", 11), ("StoreAmount", stock));
            }
            Row(db, "StoreInfoDialX", ("ID", 11), ("Code", "S11"), ("Name", "Sales store"), ("IDBranch", IDBranch), ("IDStoreRole", 10),
                ("IDStoreEval", 1), ("IDCurrency", 1), ("IsDefault", true), ("IDStock", 1), ("StockCode", "MAIN"), ("StockName", "Main stock"));

            // A company customer (contact 5001) with its terms (credit 10 000 CZK, 14 days); its account is what its saved
            // documents owe.
            Row(db, "ContactCompany", ("IDContact", 5001), ("IDContactCompany", 5001), ("Name", "Pneu Servis s.r.o."), ("IDObjectType", 1001),
                ("IDState", 1), ("IDCountry", 53), ("NumID", "87654321"), ("City", "Brno"), ("Version", 1));
            Row(db, "ContactType", ("IDContact", 5001), ("Code", "COMPANY"));
            Row(db, "PartnerBizCond", ("IDContact", 5001), ("IDOwner", IDOwner), ("IDCurrency", 1), ("IDPaymentType", 2), ("OneTimeDelivery", false),
                ("Credit", 10000m), ("IDPayType", 1), ("IDCountry", 53), ("IDOrderingType", 1));
        }
    }
}
