using System;
using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Common reference data: price rounding rules, languages, owner/branch settings, the attribute tree, the typed
        /// code lists read by code and the tool permission tree.
        /// </summary>
        static partial void FillCommon(MemoryDatabase db)
        {
            // Price rounding rules (PriceRoundDial): per currency and rounding role, tried in Sort order, the first whose
            // band [PriceFrom, PriceTo) fits rounds the price; method 10 rounds to the step in ResultExpr ("0,01").
            // 2020 = price incl. VAT (CZK: whole crowns from 100 up, tenths below), 1011 = document total,
            // 3010/3011/3012 = VAT amount, net amount and VAT coefficient of a gross amount.
            Row(db, "Dial", ("Code", "PriceRoundValueX"), ("BOType", "VELVITO.Library.Common.PriceRoundDial"));
            foreach (var (id, idCurrency, role, from, to, step, sort) in new[]
            {
                (1, 1, 2020, 100m, 1000000000m, "1", 10),
                (2, 1, 2020, 0m, 100m, "0,1", 20),
                (3, 2, 2020, 0m, 1000000000m, "0,01", 10),
                (4, 1, 1011, -1000000000m, 1000000000m, "1", 10),
                (5, 2, 1011, -1000000000m, 1000000000m, "0,01", 10),
                (6, 1, 3010, -1000000000m, 1000000000m, "0,01", 10),
                (7, 1, 3011, -1000000000m, 1000000000m, "0,01", 10),
                (8, 1, 3012, 0m, 1m, "0,0001", 10),
                (9, 2, 3010, -1000000000m, 1000000000m, "0,01", 10),
                (10, 2, 3011, -1000000000m, 1000000000m, "0,01", 10),
                (11, 2, 3012, 0m, 1m, "0,0001", 10),
            })
            {
                Row(db, "PriceRoundValueX", ("ID", id), ("Code", "R" + id), ("Name", "Rounding " + step), ("IDCurrency", idCurrency),
                    ("IDPriceRoundRole", role), ("IDRoundMethod", 10), ("PriceFrom", from), ("PriceTo", to), ("ResultExpr", step), ("Sort", sort));
            }

            // UI languages (LanguageSupport reads them by Code).
            foreach (var (id, code, name) in new[] { (1, "CS", "Czech"), (2, "SK", "Slovak"), (3, "EN", "English"), (4, "DE", "German") })
                Row(db, "LanguageX", ("ID", id), ("Code", code), ("Name", name));

            // Settings of the signed-in user's branch (1) and of a second branch (2), as pObjectSetting_S returns them:
            // the setting's type (VECTON EnumSettingType: 1 string, 2 int, 3 decimal, 5 bool, 7 int list, 8 binary),
            // its code and the stored value text.
            int idSetting = 0;
            foreach (var (code, type, value) in new (string, int, string)[]
            {
                ("OwnerCatalog.CatalogList", 7, "1,2"), ("OwnerCatalog.CatalogDefault", 2, "1"), ("OwnerItem.ArticleAssortmentDefault", 5, "True"),
                ("OwnerItem.Catalog", 2, "1"), ("OwnerBizCond.CurrencyDefault", 2, "1"), ("OwnerBizCond.PaymentDefault", 2, "1"),
                ("OwnerBizCond.PayDefault", 2, "1"), ("OwnerSimpleInvoice.Header", 8, null), ("OwnerSimpleInvoice.Text1", 1, "Thank you for your purchase."),
                ("OwnerSimpleInvoice.Text2", 1, null), ("OwnerSimpleInvoice.PrintQuestion", 5, "True"), ("OwnerSimpleInvoice.DiscountAddCalcAsync", 5, null),
                ("Owner.Stamp", 8, null), ("Owner.OpeningTime1", 1, "Mo-Fr 8-17"), ("Owner.OpeningTime2", 1, "Sa 8-12"), ("Owner.CountryDefault", 2, "53"),
                ("Owner.RPZVFirmName", 1, "VELVITO"), ("OwnerDoc.FreeFlowEditByMechanic", 5, null), ("OwnerDoc.Header", 8, "SGVhZGVy"),
                ("OwnerDoc.Footer", 8, null), ("OwnerDoc.Text1", 1, "Goods remain our property until paid."), ("OwnerDoc.Text2", 1, null),
                ("OwnerDoc.AccesoryAllow", 5, "True"), ("OwnerDoc.AccesoryAutomatic", 5, null), ("OwnerDoc.IBODAllow", 5, null),
                ("OwnerDoc.IsFlowWorkSourceRequired", 5, null), ("OwnerDoc.AddFlowWorkSourceOnAddFlow", 5, null), ("OwnerReward.Allow", 5, null),
                ("OwnerReward.Multiple", 3, null), ("OwnerAccounting.SAP", 5, null), ("OwnerStockTakingBatch.Text", 1, null),
            })
            {
                idSetting++;
                Row(db, "ObjectSetting", ("IDObjectSetting", idSetting), ("IDObject", IDBranch), ("IDObjectType", 1002), ("IDSetting", idSetting),
                    ("IDSettingType", type), ("IDSettingCategory", 1), ("SettingCode", code), ("SettingName", code), ("Value", value), ("HasParent", false));
            }
            // Branch 2 overrides two program settings and has one of its own; the text setting takes parameters.
            Row(db, "ObjectSetting", ("IDObjectSetting", 101), ("IDObject", 2), ("IDObjectType", 1002), ("IDSetting", 5), ("IDSettingType", 2),
                ("SettingCode", "OwnerBizCond.CurrencyDefault"), ("SettingName", "Default currency"), ("Value", "2"), ("ValueParent", "1"), ("HasParent", true));
            Row(db, "ObjectSetting", ("IDObjectSetting", 102), ("IDObject", 2), ("IDObjectType", 1002), ("IDSetting", 29), ("IDSettingType", 3),
                ("SettingCode", "OwnerReward.Multiple"), ("SettingName", "Reward multiple"), ("Value", "12.5"), ("ValueParent", "10"), ("HasParent", true));
            Row(db, "ObjectSetting", ("IDObjectSetting", 103), ("IDObject", 2), ("IDObjectType", 1002), ("IDSetting", 21), ("IDSettingType", 1),
                ("SettingCode", "OwnerDoc.Text1"), ("SettingName", "Document text"), ("Value", "Brno branch"), ("HasParent", false),
                ("SettingParams", "<Params><Param><IDSettingParamType>1</IDSettingParamType><Value>255</Value></Param></Params>"));

            // The attributes of companies (object type 1001): attribute groups (roots) and their attributes, of attribute type
            // 1 or 2, and the owner company's (object 1) tick of "Fleet"; pObjectAttributeTree_S joins them.
            foreach (var (id, idParent, name) in new[]
            {
                (100, int.MinValue, "Customer segment"), (101, 100, "Fleet"), (102, 100, "Retail"), (200, int.MinValue, "Services"), (201, 200, "Tyre hotel"),
            })
            {
                Row(db, "Attribute", ("IDAttribute", id), ("IDParent", idParent), ("IDObjectType", 1001), ("IDAttributeType", id < 200 ? 1 : 2), ("Code", "A" + id), ("Name", name));
            }
            Row(db, "ObjectAttributeTree", ("IDObject", IDOwner), ("IDAttribute", 101), ("Selected", true));
            // The attributes of web customers (object type 1101, which the customer edit asks for): one group of attribute type 1.
            foreach (var (id, idParent, name) in new[] { (300, int.MinValue, "Marketing consent"), (301, 300, "Newsletter"), (302, 300, "SMS offers") })
            {
                Row(db, "Attribute", ("IDAttribute", id), ("IDParent", idParent), ("IDObjectType", 1101), ("IDAttributeType", 1), ("Code", "A" + id), ("Name", name));
            }

            // Typed code lists read by their code (the Dial table names the class serving each code).
            foreach (var (code, type) in new[]
            {
                ("PaymentTypeX", "VELVITO.Library.Common.PaymentTypeDial"), ("ContactBranchInfoDialX", "VELVITO.Library.Contact.ContactBranchInfoDial"),
                ("ContactOwnerInfoDialX", "VELVITO.Library.Contact.ContactOwnerInfoDial"), ("ContactWebShopSettingDialX", "VELVITO.Library.Contact.ContactWebShopSettingDial"),
                ("VehicleKindDialX", "VELVITO.Library.Contact.VehicleKindDial"), ("VehicleModelDialX", "VELVITO.Library.Contact.VehicleModelDial"),
                ("ContactBranchNetDial", "VELVITO.Library.Core.ContactBranchNetDial"), ("ObjectTypeX", "VELVITO.Library.Core.ObjectType"),
                ("ItemLinkType", "VELVITO.Library.Item.ItemLinkTypeCollection"), ("PaymentMethodDialX", "VELVITO.Library.Payment.PaymentMethodDial"),
                ("PaymentServiceDialX", "VELVITO.Library.Payment.PaymentServiceDial"), ("PaymentServiceAuthPayUDialX", "VELVITO.Library.Payment.PaymentServiceAuthPayUDial"),
                ("VATReverseChargeType", "VELVITO.Library.Tax.VATReverseChargeTypeDial"),
            })
            {
                Row(db, "Dial", ("Code", code), ("BOType", type));
            }
            Row(db, "PaymentTypeX", ("ID", 1), ("Code", "CASH"), ("Name", "Cash"), ("IDState", 1), ("Days", 0));
            Row(db, "PaymentTypeX", ("ID", 2), ("Code", "INVOICE14"), ("Name", "Invoice, 14 days"), ("IDState", 1), ("Days", 14));
            Row(db, "ContactBranchInfoDialX", ("ID", IDBranch), ("Code", "PRG"), ("Name", "Praha"), ("IDOwner", IDOwner), ("Phone", "+420 222 111 000"),
                ("Email", "praha@velvito.example"), ("VATDateChangeMinDay", 15), ("InvoiceStornoMinDayAllow", true));
            Row(db, "ContactOwnerInfoDialX", ("ID", IDOwner), ("Code", "VELVITO"), ("Name", "VELVITO s.r.o."), ("IDCountry", 53), ("IDLanguage", 1), ("IDCurrency", 1));
            Row(db, "ContactOwnerInfoDialX", ("ID", 9), ("Code", "VELVITOSK"), ("Name", "VELVITO SK s.r.o."), ("IDCountry", 185), ("IDLanguage", 2), ("IDCurrency", 2));
            Row(db, "ContactWebShopSettingDialX", ("ID", 1), ("Code", "SHOP"), ("Name", "Web shop"), ("Email", "shop@velvito.example"), ("Logo", "iVBORw0K"));
            Row(db, "VehicleKindDialX", ("ID", 100), ("Code", "CAR"), ("Name", "Passenger car"), ("WheelCount", 4));
            Row(db, "VehicleKindDialX", ("ID", 200), ("Code", "MOTO"), ("Name", "Motorcycle"), ("WheelCount", 2));
            // A model of the series 101 that Partners.cs names.
            Row(db, "VehicleModelDialX", ("ID", 11), ("Code", "OCT3"), ("Name", "Octavia III"), ("IDVehicleModelSerie", 101));
            Row(db, "ContactBranchNetDial", ("ID", 1), ("Code", "NET1"), ("Name", "Retail net"), ("IsDefault", true), ("SalesOrganizationCode", "CZ01"));
            // Storage locations of the wheel store 61 and of the sales store 11 (StoresXml lists the stores).
            foreach (var (id, code, sort, stores, usage) in new[]
            {
                (1, "A-01", 20, "<Stores><ID>61</ID></Stores>", 3), (2, "A-02", 10, "<Stores><ID>61</ID><ID>11</ID></Stores>", 1),
                (3, "B-01", 30, "<Stores><ID>61</ID></Stores>", 2), (4, "S-01", 10, "<Stores><ID>11</ID></Stores>", 1),
            })
            {
                Row(db, "ContactLocationDialX", ("ID", id), ("Code", code), ("Name", "Location " + code), ("Sort", sort), ("StoresXml", stores), ("UsageFlag", usage));
            }
            Row(db, "ObjectTypeX", ("ID", 1001), ("Code", "COMPANY"), ("Name", "Company"), ("IDObjectTable", 1), ("ShortName", "CO"));
            Row(db, "ObjectTypeX", ("ID", 1002), ("Code", "BRANCH"), ("Name", "Branch"), ("IDObjectTable", 1), ("ShortName", "BR"));
            Row(db, "DocPriceTypeX", ("ID", 1), ("Code", "DOCTOTAL"), ("Name", "Document total"), ("DisplayText", "Total"), ("IDPriceRoundRoleInclVAT", 1011), ("IDPriceRole", 1));
            Row(db, "FlowPriceTypeX", ("ID", 1), ("Code", "UNIT"), ("Name", "Unit price"), ("DisplayText", "Unit price"), ("IDPriceRoundRoleInclVAT", 2020), ("IDPriceRole", 1));
            Row(db, "ItemLinkType", ("IDItemLinkType", 70), ("CodeItemLinkType", "CONCAT"), ("Name", "Concatenation"), ("NameFrom", "Set"), ("NameTo", "Part"), ("HasRate", false));
            Row(db, "PaymentServiceDialX", ("ID", 1), ("Code", "PAYU-CZ"), ("Name", "PayU CZ"), ("IDCountry", 53), ("NotifyUrl", "https://shop.example/payu/notify"));
            Row(db, "PaymentServiceAuthPayUDialX", ("ID", 1), ("Code", "PAYU-CZ"), ("Name", "PayU CZ"), ("IDCountry", 53), ("POSID", "300746"), ("ClientID", "300746"));
            // The branch's wheel store (store role 60, descriptor type 20, store type 100).
            Row(db, "StoreInfoDialX", ("ID", 61), ("Code", "S61"), ("Name", "Wheel store"), ("IDBranch", IDBranch), ("IDStoreRole", 60), ("IDStoreDescriptorType", 20),
                ("IDStoreType", 100), ("IDCurrency", 1), ("IsDefault", false), ("IDStock", 1));
            Row(db, "VATReverseChargeType", ("ID", 1), ("Code", "RC-CZ"), ("Name", "Reverse charge (CZ)"), ("IDCountry", 53));

            // T-1: the tool permission tree (pToolPermDial_S is asked for stock 2).
            Row(db, "ToolPermDial", ("ID", 1), ("Code", "DOCS"), ("Name", "Documents"), ("IDStock", 2), ("IDToolType", 10), ("ToolPermStock", true));
            Row(db, "ToolPermDial", ("ID", 2), ("Code", "DOCS-ORDER"), ("Name", "Orders"), ("IDParent", 1), ("IDStock", 2), ("IDToolType", 11), ("ToolPermStock", false));
            Row(db, "ToolPermDial", ("ID", 3), ("Code", "STORE"), ("Name", "Store"), ("IDStock", 1), ("IDToolType", 20), ("ToolPermStock", true));
        }
    }
}
