using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Reference data of the price lists: value types, the price-search scopes of a branch and of
        /// price lists, the price-list values of a few articles and supplier catalogue presets. Contacts: 5000 central
        /// office, 5100 branch, 5200 customer with a contract price list, 6001 supplier, 6002 its mediator.
        /// </summary>
        static partial void FillPrices(MemoryDatabase db)
        {
            // Price-list value types (kind 1 = amount, 2 = percentage; source 1 = calculated, 2 = entered).
            const string vat = "<IDTaxTypeTable><IDTaxType>10</IDTaxType></IDTaxTypeTable>";
            foreach (var (id, code, name, kind, source, calcType, taxTypes, owner, counter) in new[]
            {
                (1, "PRICE", "Sale price", 1, 2, int.MinValue, vat, IDOwner, 0),
                (3, "DISCOUNT", "Discount from list price", 2, 2, int.MinValue, null, IDOwner, 5),
                (51, "SURCHARGE", "Surcharge on purchase price", 2, 2, int.MinValue, null, IDOwner, 0),
                (300, "LIST", "List price", 1, 1, 1, vat, 0, 0),
            })
            {
                Row(db, "PriceListValueType", ("IDPriceListValueType", id), ("Code", code), ("ShortName", code), ("Name", name), ("IDPriceListValueKind", kind),
                    ("IDPriceListValueSource", source), ("IDPriceListCalcType", calcType), ("IDTaxTypeTable", taxTypes), ("IDPriceRoundRole", 2020),
                    ("IDOwner", owner), ("Counter", counter), ("IsSystem", owner == 0));
            }
            // The code list PriceListValueTypeX is read from the same rows.
            Row(db, "DialTable", ("Code", "PriceListValueTypeX"), ("Table", "PriceListValueType"));

            // Price-search scopes: the branch's (a code list: the signed-in user's branch searches the owner's prices; branch
            // 5100's entries have IDs from 51001) and each price list's; a price found through a scope takes the scope's weight.
            Row(db, "Dial", ("Code", "PriceSearchScopeBranchDialX"), ("BOType", "VELVITO.Library.PriceList.PriceSearchScopeBranchDial"));
            Row(db, "PriceSearchScopeBranchDialX", ("ID", 1), ("Code", "PRG"), ("Name", "Praha"), ("IDContactBranch", IDBranch), ("IDContact", IDOwner), ("ContactWeight", 10));
            foreach (var (id, contact, weight) in new[] { (51001, 5100, 1), (51002, 5000, 2), (51003, 6001, 3) })
                Row(db, "PriceSearchScopeBranchDialX", ("ID", id), ("Code", "B5100-" + contact), ("Name", "Branch 5100"), ("IDContactBranch", 5100), ("IDContact", contact), ("ContactWeight", weight));
            // Price list 5105 weighs the branch and the central office its own way.
            foreach (var (id, priceList, contact, weight) in new[] { (1, 5101, 5000, 2), (2, 5102, 5100, 1), (3, 5103, 6001, 3), (4, 5104, 5200, 1),
                (5, 5105, 5100, 4), (6, 5105, 5000, 4) })
                Row(db, "PriceSearchScope", ("IDPriceSearchScope", id), ("IDPriceList", priceList), ("IDContact", contact), ("ContactWeight", weight));

            // Price-list values (the rows of the branch 5100's item details and of the price searches): price list,
            // item, value type, role (10 sale, 100 purchase), item type (10 price, 20 calculation), value, its tax type (10: the
            // value includes VAT) and VAT rate. All are of the price-list zone 10 that the searches ask for, but 8113 of zone 20;
            // 8112 is the branch's price given only to the customer 5200.
            var priceLists = new[]
            {
                (ID: 5101, Name: "Central retail", Contact: 5000, Weight: 2, Priority: 2, Editable: false),
                (ID: 5102, Name: "Branch prices", Contact: 5100, Weight: 1, Priority: 1, Editable: true),
                (ID: 5103, Name: "Supplier purchase", Contact: 6001, Weight: 3, Priority: 1, Editable: true),
                (ID: 5104, Name: "Customer contract", Contact: 5200, Weight: 1, Priority: 1, Editable: true),
            };
            foreach (var (id, priceList, item, type, role, itemType, value, taxType, taxRate) in new[]
            {
                (8101, 0, 7001, 300, 10, 10, 1999m, 10, 0.21m),
                (8102, 1, 7001, 3, 10, 10, 15m, 0, decimal.MinValue),
                (8103, 0, 7002, 300, 10, 10, 1500m, 10, 0.21m),
                (8104, 1, 7003, 3, 10, 10, 10m, 0, decimal.MinValue),
                (8105, 1, 7004, 51, 10, 10, 10m, 0, decimal.MinValue),
                (8106, 2, 7004, 1, 100, 10, 1000m, 0, decimal.MinValue),
                (8107, 1, 7001, 1, 10, 20, 1800m, 0, decimal.MinValue),
                (8108, 3, 7002, 1, 10, 10, 1400m, 0, decimal.MinValue),
                (8109, 1, 7002, 1, 10, 10, 1000m, 0, decimal.MinValue),
                (8110, 1, 7005, 1, 10, 10, 1000m, 0, decimal.MinValue),
                (8111, 0, 7005, 300, 10, 10, 2420m, 10, 0.21m),
                (8112, 1, 7003, 1, 10, 10, 880m, 0, decimal.MinValue),
                (8113, 1, 7002, 1, 10, 10, 950m, 0, decimal.MinValue),
            })
            {
                var list = priceLists[priceList];
                Row(db, "PriceListItemDetail", ("IDPriceListItem", id), ("IDPriceListValue", id + 1000), ("IDPriceListValueDetail", id + 2000),
                    ("IDPriceList", list.ID), ("PriceListName", list.Name), ("Priority", list.Priority), ("Editable", list.Editable),
                    ("IDContact", list.Contact), ("ContactWeight", list.Weight), ("IDSupplier", list.Contact == 6001 ? 6001 : int.MinValue),
                    ("IDContactOwner", IDOwner), ("IDContactProvider", IDOwner), ("IDContactBranch", 5100), ("IDPriceListItemType", itemType),
                    ("IDItem", item), ("IDArticle", item), ("ItemName", "Article " + item), ("ArticleWeight", 1),
                    ("IDPriceListValueType", type), ("IDPriceListValueKind", type == 3 || type == 51 ? 2 : 1), ("IDPriceListValueRole", role),
                    ("IDCurrency", 1), ("CurrencyCode", "CZK"), ("Value", value), ("IDTaxType", taxType), ("TaxRate", taxRate),
                    ("IDPriceListZone", id == 8113 ? 20 : 10), ("IDContactPartner", id == 8112 ? 5200 : int.MinValue));
            }

            // Stock and purchase prices known for surcharged articles.
            Row(db, "PriceSearchSurchargeData", ("IDItem", 7004), ("StorePrice", 800m), ("StorePriceLast", decimal.MinValue), ("PurchasePriceLast", 950m));

            // Catalogue presets of a supplier's items, through its mediator and direct.
            Row(db, "SupplierItem", ("IDSupplierItem", 2), ("IDSupplier", 6001), ("IDMediator", 6002), ("IDOwner", IDOwner), ("IDCatalog", 1),
                ("IDHierarchyType", 20), ("IDHierarchy", 302), ("HierarchyCode", "MICHELIN-B2B"), ("HierarchyName", "Michelin (mediated)"));
            Row(db, "SupplierItem", ("IDSupplierItem", 1), ("IDSupplier", 6001), ("IDOwner", IDOwner), ("IDCatalog", 1), ("IDHierarchyType", 20),
                ("IDHierarchy", 301), ("HierarchyCode", "MICHELIN"), ("HierarchyName", "Michelin"));
        }
    }
}
