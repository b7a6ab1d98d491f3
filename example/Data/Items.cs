using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Reference data of the catalogue items: catalogues, item types, units and unit roles, text and code types, link
        /// types, and the taxes an item can carry.
        /// </summary>
        static partial void FillItems(MemoryDatabase db)
        {
            // Catalogues: 1 of the signed-in owner (in CZ), 2 of another owner (in SK). Read under both codes the code uses.
            foreach (string code in new[] { "CatalogDialX", "CatalogDial" })
            {
                Row(db, "Dial", ("Code", code), ("BOType", "VELVITO.Library.Item.CatalogDial"));
                Row(db, code, ("ID", 1), ("Code", "OWN"), ("Name", "Own catalogue"), ("IDOwner", IDOwner), ("IDOwnerCountry", 53));
                Row(db, code, ("ID", 2), ("Code", "SUPPLIER"), ("Name", "Supplier catalogue"), ("IDOwner", 9), ("IDOwnerCountry", 185));
            }

            // Item object types (the code looks them up by these codes).
            foreach (string code in new[] { "ObjectItemTypeX", "ObjectItemType" })
            {
                Row(db, code, ("ID", 2001), ("Code", "ARTICLE"), ("Name", "Article"));
                Row(db, code, ("ID", 2020), ("Code", "SERVICE"), ("Name", "Service"));
            }

            // Units: pieces and boxes are the units of articles (pieces first, the default), hours of services; unit 2 is the
            // litre (of the code list only), so the box is unit 5.
            foreach (string code in new[] { "UnitX", "Unit" })
            {
                Row(db, "Dial", ("Code", code), ("BOType", "VELVITO.Library.Item.UnitDial"));
                Row(db, code, ("ID", 1), ("Code", "PCS"), ("Name", "pcs"), ("IndivisibleAmount", 1m), ("HasMeasures", false), ("IDObjectType", 2001));
                Row(db, code, ("ID", 5), ("Code", "BOX"), ("Name", "box"), ("IndivisibleAmount", 1m), ("HasMeasures", false), ("IDObjectType", 2001));
                Row(db, code, ("ID", 3), ("Code", "KG"), ("Name", "kg"), ("IndivisibleAmount", 0.001m), ("HasMeasures", true), ("IDObjectType", null));
                Row(db, code, ("ID", 4), ("Code", "HOUR"), ("Name", "hour"), ("IndivisibleAmount", 0.25m), ("HasMeasures", false), ("IDObjectType", 2020));
            }
            Row(db, "UnitX", ("ID", 2), ("Code", "L"), ("Name", "litre"), ("IndivisibleAmount", 0.1m), ("HasMeasures", true));
            // Unit roles: 1 marks an item's base unit (the others convert to it).
            foreach (var (id, code) in new[] { (1, "BASE"), (2, "SALE"), (3, "PURCHASE") })
                Row(db, "UnitRoleX", ("ID", id), ("Code", code), ("Name", code));

            // Item text types and additional code types.
            foreach (var (id, code) in new[] { (1, "DESCRIPTION"), (2, "NOTE") })
                Row(db, "ItemTextTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (1, "SUPPLIER"), (2, "PRODUCER") })
                Row(db, "ItemCodeType", ("ID", id), ("Code", code), ("Name", code));

            // Kinds of links between items; accessories carry a rate (so many units of the accessory per unit of the item).
            foreach (var (id, code, from, to, hasRate) in new[]
            {
                (10, "ACCESSORY", "Accessory of", "Accessories", true), (20, "REPLACEMENT", "Replaces", "Replacements", false),
                (40, "DISPLACEMENT", "Displaces", "Displaced by", false), (50, "EQUIVALENT", "Equivalent of", "Equivalents", false),
                (90, "SUPERIOR", "Superior of", "Inferiors", false),
            })
            {
                Row(db, "ItemLinkType", ("IDItemLinkType", id), ("CodeItemLinkType", code), ("NameFrom", from), ("NameTo", to), ("LinkType", code),
                    ("HasRate", hasRate));
            }
            foreach (var (id, code) in new[] { (1, "BRAND"), (2, "SEASON"), (3, "CATEGORYPROP") })
                Row(db, "HierarchyRole", ("ID", id), ("Code", code), ("Name", code));

            // The main catalogue's brand hierarchy (pHierarchySelect_S reads it): two brands, one with a product line.
            foreach (var (id, parent, code, name) in new[] { (101, 0, "NOKIAN", "Nokian"), (102, 101, "NOKIAN-WR", "Nokian WR"), (103, 0, "MICHELIN", "Michelin") })
            {
                Row(db, "Hierarchy", ("ID", id), ("IDParent", parent == 0 ? (object)null : parent), ("IDCatalog", 1), ("IDHierarchyRole", 1),
                    ("IDHierarchyType", 1), ("IDObjectType", 2001), ("Code", code), ("Name", name), ("FullCode", code), ("FullName", name));
            }

            // The storage of a customer's wheels (setting UskladneniIDItem, 110 by default): the service of an order's wheel
            // lines, by the piece at the standard VAT rate.
            Row(db, "Item", ("IDItem", 110), ("Code", "STORAGE"), ("Name", "Wheel storage"), ("IDObjectType", 2020), ("IDCatalog", 1), ("IDOwner", IDOwner),
                ("IDState", 1), ("IDVATReverseChargeType", null));
            Row(db, "ItemUnit", ("IDItem", 110), ("IDUnit", 1), ("IDUnitRoleList", new[] { 1, 2 }), ("Selected", true));
            Row(db, "ItemTax", ("IDItem", 110), ("IDTax", 1));

            // The VAT rates an item may carry for sale (tax type 10, business type 10) per country (pItemTax_S offers them).
            foreach (var (id, code, name, country, currency, rate) in new[]
            {
                (1, "BASECZ", "Standard rate CZ", 53, 1, 21m), (2, "REDUCEDCZ", "Reduced rate CZ", 53, 1, 12m), (3, "BASESK", "Standard rate SK", 185, 2, 23m),
            })
            {
                Row(db, "Tax", ("IDTax", id), ("TaxCode", code), ("TaxName", name), ("IDTaxType", 10), ("IDTaxBizType", 10), ("IDCountry", country),
                    ("IDCurrency", currency), ("TaxRate", rate), ("Amount", 1m), ("IDVATReverseChargeType", null));
            }
        }
    }
}
