/*
 * Checks shared library helpers: object attribute trees, owner and object settings, application
 * settings read from configuration, price and VAT arithmetic, base conversion, code lists read by
 * code, UI language lookup and sample objects. Each test reads or saves through the public API and
 * asserts what comes back. Tests that change process-wide state (configuration entries, the
 * application mode, the thread's UI culture) restore it in a finally block, since all tests share
 * one process and run one at a time. In the results, decimal.MinValue and int.MinValue mark a
 * missing value.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Threading;
using Task = System.Threading.Tasks.Task;
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Tools;
using VELVITO.Example;
using VELVITO.Library.Common;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;
using VELVITO.Library.Item;
using VELVITO.Library.Payment;
using VELVITO.Library.PriceList;
using VELVITO.Library.Store;
using VELVITO.Library.Tax;
using VELVITO.Library.Test;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class CommonTests
    {
        public CommonTests() => Host.Start();

        // C-15: attribute tree of an object.

        [Fact]
        public void AttributeTickIsSavedAndFetchedBack()
        {
            // Ticks attribute 201 for the owner and saves the tree.
            ObjectAttributeTreeCollection tree = ObjectAttributeTreeCollection.Get(Host.IDOwner, 1001);
            tree.Single(a => a.ID == 201).Selected = true;
            tree.Save();

            // With the third argument 2, only entries 200 and 201 are returned. The tick on 101,
            // which this test does not set, is still read back after the Save of 201.
            ObjectAttributeTreeCollection fetched = ObjectAttributeTreeCollection.Get(Host.IDOwner, 1001, 2);
            Assert.Equal(new[] { 200, 201 }, fetched.Select(a => a.ID));
            Assert.True(fetched.Single(a => a.ID == 201).Selected);
            Assert.True(ObjectAttributeTreeCollection.Get(Host.IDOwner, 1001).Single(a => a.ID == 101).Selected);
        }

        [Fact]
        public void NewObjectGetsTheWholeTreeUntickedAndKeepsItsFirstTick()
        {
            // Object 7015 starts with the whole tree unticked. After one tick and a Save, only 102
            // is read back as selected.
            ObjectAttributeTreeCollection tree = ObjectAttributeTreeCollection.Get(7015, 1001);
            Assert.Equal(new[] { 100, 101, 102, 200, 201 }, tree.Select(a => a.ID));
            Assert.DoesNotContain(tree, a => a.Selected);
            tree.Single(a => a.ID == 102).Selected = true;
            tree.Save();

            Assert.Equal(new[] { 102 }, ObjectAttributeTreeCollection.Get(7015, 1001).Where(a => a.Selected).Select(a => a.ID));
        }

        [Fact]
        public void AttributeGroupCannotBeTicked()
        {
            ObjectAttributeTreeCollection tree = ObjectAttributeTreeCollection.Get(Host.IDOwner, 1001);
            // Ticking entry 100 is refused in the setter itself with a SecurityException, before
            // any Save.
            Assert.Throws<SecurityException>(() => tree.Single(a => a.ID == 100).Selected = true);
        }

        // C-16: owner / branch settings and application settings.

        [Fact]
        public async Task OwnerSettingsOfTheUsersBranchAreReadAsTypedValues()
        {
            // Given int.MinValue, EnsureCurrent returns the settings of Host.IDBranch, and the
            // typed getters below read those settings.
            ObjectSettingCollection current = await OwnerSetting.EnsureCurrent(int.MinValue);

            Assert.Equal(Host.IDBranch, current.IDObject);
            Assert.Equal(new[] { 1, 2 }, OwnerSetting.OwnerCatalog_CatalogList(Host.IDBranch));
            Assert.Equal(53, OwnerSetting.Owner_CountryDefault(Host.IDBranch));
            Assert.True(OwnerSetting.OwnerItem_ArticleAssortmentDefault(Host.IDBranch));
            // The binary setting comes back as bytes, and ASCII decoding turns them into the
            // stored text.
            Assert.Equal("Header", System.Text.Encoding.ASCII.GetString(OwnerSetting.OwnerDoc_Header(Host.IDBranch)));
            // A binary setting without a value gives the getter's default.
            Assert.Empty(OwnerSetting.OwnerSimpleInvoice_Header(Host.IDBranch));
        }

        [Fact]
        public void ObjectSettingIsSavedAndFetchedBack()
        {
            ObjectSettingCollection settings = ObjectSettingCollection.Get(2, 1002, false);
            settings.Single(s => s.SettingCode == "OwnerReward.Multiple").Value = 15.5m;
            // The decimal 15.5 is saved and read back. For CurrencyDefault the stored 2 is
            // returned, not the passed default of 1.
            settings.Save();

            Assert.Equal(15.5m, ObjectSettingCollection.Get(2).GetValue("OwnerReward.Multiple", 0m));
            Assert.Equal(2, ObjectSettingCollection.Get(2).GetValue("OwnerBizCond.CurrencyDefault", 1));
        }

        [Fact]
        public void ObjectSettingOfAnotherTypeIsRefused()
        {
            ObjectSettingCollection settings = ObjectSettingCollection.Get(2, 1002, false);
            // The string assignment to an int-typed setting is accepted. The type rule fails only
            // at Save, with an AvalancheException that carries the
            // ObjectSetting_ValueTypeValidRule text.
            settings.Single(s => s.SettingCode == "OwnerBizCond.CurrencyDefault").Value = "EUR";

            var error = Assert.Throws<AvalancheException>(() => settings.Save());
            Assert.Contains(VECTON.Library.Properties.Resources.ObjectSetting_ValueTypeValidRule, error.Message);
        }

        [Fact]
        public void SettingsOfSeveralObjectsAreReadTogether()
        {
            // Setting 5 is read for two objects at once, giving one row per object; the rows are
            // ordered by object ID before comparing.
            ObjectSettingCollection settings = ObjectSettingCollection.Get(new[] { Host.IDBranch, 2 }, new[] { 5 });
            Assert.Equal(new object[] { 1, 2 }, settings.OrderBy(s => s.IDObject).Select(s => s.Value));
        }

        [Fact]
        public void MissingSettingIsReported()
        {
            // A code that the collection does not hold raises an exception naming the code instead
            // of returning the passed default.
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => ObjectSettingCollection.Get(2).GetValue("Owner.Stamp", new byte[0]));
            Assert.Contains("Owner.Stamp", error.Message);
        }

        [Fact]
        public void SettingParamsAreParsed()
        {
            ObjectSetting text = ObjectSettingCollection.Get(2).Single(s => s.SettingCode == "OwnerDoc.Text1");
            // The stored parameter XML of OwnerDoc.Text1 yields one parameter, of type 1 with
            // value "255".
            Assert.Equal((1, "255"), (text.SettingParams.Single().IDSettingParamType, text.SettingParams.Single().Value));

            SettingParamCollection parameters = SettingParamCollection.Get(
                "<Params><Param><IDSettingParamType>1</IDSettingParamType><Value>10</Value></Param><Param><IDSettingParamType>4</IDSettingParamType><Value>A;B</Value></Param></Params>");
            // Values are kept as text, so "A;B" is not split, and a whitespace-only string yields
            // an empty collection.
            Assert.Equal(new[] { "1=10", "4=A;B" }, parameters.Select(p => p.IDSettingParamType + "=" + p.Value));
            Assert.Empty(SettingParamCollection.Get(" "));
        }

        [Theory]
        [InlineData(null, "TESTENV", true, false, true, false)]
        [InlineData("TYRESERVICEMODE", "PRODENV", false, true, false, true)]
        public void ApplicationModeAndEnvironmentAreRead(string mode, string env, bool gpd, bool tyreService, bool test, bool prod)
        {
            // Casting to the concrete ConfigurationManager gives access to Set, which changes
            // entries during the test.
            var configuration = (ConfigurationManager)ApplicationContext.ConfigurationManager;
            try
            {
                ApplicationContext.ApplicationMode = mode;
                configuration.Set("ApplicationEnv", env);
                // A null mode sets GPDMode, and TYRESERVICEMODE sets TyreServiceMode. TESTENV and
                // PRODENV each set only their own flag.
                Assert.Equal((gpd, tyreService, test, prod), (Settings.GPDMode, Settings.TyreServiceMode, Settings.TESTEnv, Settings.PRODEnv));
            }
            finally
            {
                // The mode and environment are process-wide, so they are put back to null and
                // TESTENV whatever the asserts did.
                ApplicationContext.ApplicationMode = null;
                configuration.Set("ApplicationEnv", "TESTENV");
            }
        }

        [Fact]
        public void StorageServiceItemDefaultsTo110()
        {
            var configuration = (ConfigurationManager)ApplicationContext.ConfigurationManager;
            // The configured value is saved here so that the finally block can restore it.
            string configured = configuration["UskladneniIDItem"];
            try
            {
                configuration.Set("UskladneniIDItem", null);
                // With no entry the item falls back to 110, and a configured "120" is parsed to
                // 120.
                Assert.Equal(110, Settings.UskladneniIDItem);
                configuration.Set("UskladneniIDItem", "120");
                Assert.Equal(120, Settings.UskladneniIDItem);
            }
            finally
            {
                configuration.Set("UskladneniIDItem", configured);
            }
        }

        // C-17: price, margin and VAT arithmetic.

        [Fact]
        public void MarginsAndBonusesAreComputed()
        {
            // The sale price 90 against a retail price of 100 gives (90 − 100) / 100 = −10 %.
            Assert.Equal(-10m, BusinessCalc.SalePriceRetailPricePerc(90m, 100m));
            // 121 including 21 % VAT is a net 100, so against 80 the margin is (100 − 80) / 100 =
            // 20 %.
            Assert.Equal(20m, BusinessCalc.SalePriceStoreAvgPricePerc(121m, 80m, 0.21m));
            Assert.Equal(20m, BusinessCalc.SalePricePurchasePricePerc(121m, 80m, 0.21m));
            // The difference −20 is the purchase price 80 less the net sale price 100.
            Assert.Equal(-20m, BusinessCalc.SalePricePurchasePriceDiff(121m, 80m, 0.21m));
            // Purchase 100 less 10 % and 5 absolute is 85 against a net sale of 100.
            Assert.Equal(15m, BusinessCalc.SalePricePurchasePriceBonusIPerc(121m, 100m, 0.21m, 10m, 5m));
            Assert.Equal(15m, BusinessCalc.SalePriceStoreAvgPriceBonusIPerc(121m, 100m, 0.21m, 10m, 5m));
            // Both bonuses are summed: 100 less 15 % and 5 absolute is 80.
            Assert.Equal(20m, BusinessCalc.SalePricePurchasePriceBonusIAndIIPerc(121m, 100m, 0.21m, 10m, 5m, 2m, 3m));
            Assert.Equal(20m, BusinessCalc.SalePriceStoreAvgPriceBonusIAndIIPerc(121m, 100m, 0.21m, 10m, 5m, 2m, 3m));
            // 5 % of 200 is 10, and adding the absolute 3 gives 13.
            Assert.Equal(13m, BusinessCalc.PriceBonus(200m, 5m, 3m));
            Assert.Equal(10m, BusinessCalc.PriceDiff(110m, 100m));
            // 110 against 100 is a difference of 10, and as a percentage of 100 that is 10 %.
            Assert.Equal(10m, BusinessCalc.PricePerc(110m, 100m));
        }

        [Fact]
        public void MissingValuesGiveNoValue()
        {
            // A zero divisor or a missing price, rate or bonus percentage gives decimal.MinValue
            // back. RemoveVAT with a missing rate instead returns the price unchanged.
            const decimal none = decimal.MinValue;
            Assert.Equal(none, BusinessCalc.SalePriceRetailPricePerc(90m, 0m));
            Assert.Equal(none, BusinessCalc.SalePricePurchasePricePerc(0m, 80m, 0.21m));
            Assert.Equal(none, BusinessCalc.SalePricePurchasePriceBonusIPerc(121m, 100m, 0.21m, none, 5m));
            Assert.Equal(none, BusinessCalc.SalePriceStoreAvgPricePerc(121m, 80m, none));
            Assert.Equal(none, BusinessCalc.PricePerc(none, 100m));
            Assert.Equal(none, BusinessCalc.AddVAT(none, 0.21m, 1));
            Assert.Equal(100m, BusinessCalc.RemoveVAT(100m, none, 1));
            // A missing absolute bonus counts as zero.
            Assert.Equal(10m, BusinessCalc.PriceBonus(200m, 5m, none));
        }

        [Theory]
        [InlineData(true, 99.99, 1, 121.0)]     // CZK from 100 up: whole crowns
        [InlineData(true, 41.37, 1, 50.1)]      // CZK below 100: tenths
        [InlineData(true, 99.99, 2, 120.99)]    // EUR: cents
        [InlineData(true, 99.99, 3, 120.9879)]  // no rule for the currency: unrounded
        [InlineData(false, 100.0, 2, 82.64)]
        [InlineData(false, 121.0, 1, 100.0)]
        [InlineData(false, -121.0, 1, -100.0)]  // no CZK band below zero
        public void VATIsAddedAndRemovedWithTheCurrencysRounding(bool add, double value, int idCurrency, double expected)
        {
            // Worked numbers: 99.99 × 1.21 = 120.9879, and 41.37 × 1.21 = 50.0577, which becomes
            // 50.1 in tenths. Removing VAT, 100 / 1.21 = 82.6446… becomes 82.64 in cents, and −121
            // / 1.21 = −100.
            decimal result = add ? BusinessCalc.AddVAT((decimal)value, 0.21m, idCurrency) : BusinessCalc.RemoveVAT((decimal)value, 0.21m, idCurrency);
            Assert.Equal((decimal)expected, result);
            PriceRoundDial dial = PriceRoundDial.Get("PriceRoundValueX");
            // The overload that takes the PriceRoundValueX dial must give the same result as the
            // one without a dial.
            Assert.Equal(result, add ? BusinessCalc.AddVAT(dial, (decimal)value, 0.21m, idCurrency) : BusinessCalc.RemoveVAT(dial, (decimal)value, 0.21m, idCurrency));
        }

        // C-18: numbers between bases.

        [Theory]
        [InlineData(123456, 36, "2N9C")]
        [InlineData(35, 36, "Z")]
        public void NumbersAreConvertedBetweenBases(int number, int numericalSystem, string text)
        {
            // 123456 = 2·36³ + 23·36² + 9·36 + 12. With digits 0–9 then A–Z this reads "2N9C", and
            // ToDecimal turns the text back into the same number.
            Assert.Equal(text, NumericalSystemConverter.FromDecimal(number, numericalSystem));
            Assert.Equal(number, NumericalSystemConverter.ToDecimal(text, numericalSystem));
        }

        [Fact]
        public void ZeroHasNoDigits()
        {
            // Zero yields an empty string rather than "0".
            Assert.Equal(string.Empty, NumericalSystemConverter.FromDecimal(0, 36));
        }

        // C-19: code lists read by code.

        public static TheoryData<Func<string, IDial>, string, int, string, string> Dials => new TheoryData<Func<string, IDial>, string, int, string, string>
        {
            { PaymentTypeDial.Get, "PaymentTypeX", 2, "Days", "14" },
            { ContactBranchInfoDial.Get, "ContactBranchInfoDialX", Host.IDBranch, "VATDateChangeMinDay", "15" },
            { ContactOwnerInfoDial.Get, "ContactOwnerInfoDialX", 9, "IDCurrency", "2" },
            { ContactWebShopSettingDial.Get, "ContactWebShopSettingDialX", 1, "Email", "shop@velvito.example" },
            { PartnerAnonymous.Get, "PartnerAnonymousX", 4, "ContactTypeCode", "PERSON" },
            { VehicleKindDial.Get, "VehicleKindDialX", 200, "WheelCount", "2" },
            { VehicleModelDial.Get, "VehicleModelDialX", 11, "IDVehicleModelSerie", "101" },
            { VehicleModelSerieDial.Get, "VehicleModelSerieDialX", 101, "IDVehicleBrand", "10" },
            { ContactBranchNetDial.Get, "ContactBranchNetDial", 1, "SalesOrganizationCode", "CZ01" },
            { ContactLocationDial.Get, "ContactLocationDialX", 2, "IDStoreList", "61,11" },
            { CountryDial.Get, "CountryX", 185, "PhonePrefix", "+421" },
            { CurrencyDial.Get, "CurrencyX", 2, "SG", "€" },
            { ObjectType.Get, "ObjectTypeX", 1002, "ShortName", "BR" },
            { DocCancelReasonType.Get, "DocCancelReasonTypeX", 1, "IDDocTypeList", "10,20" },
            { DocPriceTypeCollection.Get, "DocPriceTypeX", 1, "IDPriceRoundRoleInclVAT", "1011" },
            { FlowPriceTypeCollection.Get, "FlowPriceTypeX", 1, "DisplayText", "Unit price" },
            { CatalogDial.Get, "CatalogDialX", 2, "IDOwnerCountry", "185" },
            { UnitDial.Get, "UnitX", 2, "IndivisibleAmount", "0.1" },
            { ItemLinkTypeCollection.Get, "ItemLinkType", 10, "NameTo", "Accessories" },
            { PaymentMethodDial.Get, "PaymentMethodDialX", 1, "MaxValue", "100000" },
            { PaymentServiceDial.Get, "PaymentServiceDialX", 1, "NotifyUrl", "https://shop.example/payu/notify" },
            { PaymentServiceAuthPayUDial.Get, "PaymentServiceAuthPayUDialX", 1, "POSID", "300746" },
            { PriceSearchScopeBranchDial.Get, "PriceSearchScopeBranchDialX", 1, "ContactWeight", "10" },
            { StoreInfoDial.Get, "StoreInfoDialX", 61, "IDStoreRole", "60" },
            { VATReverseChargeTypeDial.Get, "VATReverseChargeType", 1, "IDCountry", "53" },
        };

        /// <summary>
        /// Each Dials row names a dial factory, a code-list code, an entry ID, a column and its
        /// expected text. int[] columns are joined with commas, and other values use the invariant
        /// culture, so 0.1 keeps its dot. The last assert checks that ToolSupport.GetDial gives the
        /// same dial type for the code.
        /// </summary>
        [Theory]
        [MemberData(nameof(Dials))]
        public void CodeListEntriesAreReadWithTheirColumns(Func<string, IDial> get, string code, int id, string property, string expected)
        {
            IDialEntry entry = get(code).GetEntry("ID", id);
            object value = entry.GetPropertyValue(property);
            string text = value is int[] list ? string.Join(",", list) : Convert.ToString(value, CultureInfo.InvariantCulture);
            Assert.Equal(expected, text);
            Assert.IsType(get(code).GetType(), ToolSupport.GetDial(code));
        }

        [Fact]
        public async Task OwnerInfoAndDefaultStoresAreFoundByOwnerAndBranch()
        {
            // Owner 9 gives country 185, language 2 and currency 2. Owner 999, with no entry,
            // gives int.MinValue, and so does the async store lookup for 999.
            Assert.Equal((185, 2, 2), (ContactOwnerInfoDial.GetIDCountry(9), ContactOwnerInfoDial.GetIDLanguage(9), ContactOwnerInfoDial.GetIDCurrency(9)));
            Assert.Equal(int.MinValue, ContactOwnerInfoDial.GetIDCountry(999));
            Assert.Equal(61, StoreInfoDial.GetDefaultIDStoreVehicleWheels(Host.IDBranch));
            Assert.Equal(int.MinValue, await StoreInfoDial.GetDefaultIDStoreVehicleWheelsAsync(999));
        }

        [Fact]
        public void LocationsOfAStoreAreFilteredAndSorted()
        {
            var locations = (ContactLocationDial)ToolSupport.GetDial("ContactLocationDialX");
            // Store 61's locations come back in the order shown. Flag 2 drops A-02 and T-61, and
            // the filter "B" leaves only B-01. The table form takes a list of store IDs, here 11.
            Assert.Equal(new[] { " ", "A-02", "A-01", "B-01", "T-61" }, locations.GetLocationsForStore(61).Select(l => l.Code));
            // Every bit of the usage flag must be set.
            Assert.Equal(new[] { " ", "A-01", "B-01" }, locations.GetLocationsForStore(61, 2).Select(l => l.Code));
            Assert.Equal(new[] { "B-01" }, locations.GetLocationsForStore(61, 0, false, "B").Select(l => l.Code));
            Assert.Equal(new[] { "A-02", "S-01" }, locations.GetLocationsForStoreTable(new[] { 11 }, 0, false).Select(l => l.Code));
        }

        [Fact]
        public void CodeListHelpersPickTheirEntries()
        {
            var reasons = (DocCancelReasonType)ToolSupport.GetDial("DocCancelReasonTypeX");
            Assert.True(reasons.HasDocTypeAnyReasonType(10));
            Assert.False(reasons.HasDocTypeAnyReasonType(30));
            // Document type 20 lists reasons 1 and 2 and then an extra entry with ID int.MinValue.
            // Type 30 has no reason, so the check above is false.
            Assert.Equal(new[] { 1, 2, int.MinValue }, reasons.GetDocTypeReasonTypeList(20).Select(r => r.ID));
            Assert.Equal(new[] { "OWN" }, CatalogDial.Get("CatalogDialX").OnlyOwnCatalog().Select(c => c.Code));
        }

        [Fact]
        public async Task ItemLinkTypeIsReadByID()
        {
            ItemLinkType linkType = ItemLinkType.Get(10);
            Assert.Equal(("ACCESSORY", true), (linkType.Code, linkType.HasRate));
            // The async form reads the same code list, and ID 70 has the code CONCAT.
            Assert.Equal("CONCAT", (await ItemLinkType.GetAsync(70)).Code);
        }

        // CO-8: the UI language.

        [Theory]
        [InlineData("cs-CZ", "CS", 1)]
        [InlineData("ja-JP", "JA", int.MinValue)]
        public async Task LanguageOfTheUserInterfaceIsResolved(string culture, string code, int idLanguage)
        {
            CultureInfo previous = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The UI culture alone decides the result: cs-CZ gives CS and ID 1, while ja-JP
                // gives JA, which has no language ID and so yields int.MinValue. The async lookup
                // by code must agree.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                Assert.Equal(code, LanguageSupport.GetLanguageCode());
                Assert.Equal(idLanguage, LanguageSupport.GetIDLanguage());
                Assert.Equal(idLanguage, await LanguageSupport.GetIDLanguageAsync(code));
            }
            finally
            {
                // The previous UI culture is restored so that later tests on this thread read
                // their own language.
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }

        // T-1: sample objects.

        [Fact]
        public async Task SampleObjectsAreMade()
        {
            // Each Get or GetAsync hands out the next lower negative ID, so the async call returns
            // root.ID − 1. The name embeds the ID, and ten children are made.
            RootObject root = RootObject.Get();
            Assert.True(root.ID < 0);
            Assert.Equal($"Název {root.ID}", root.Name);
            Assert.Equal(10, root.ChildItemCollection.Count);
            Assert.Equal(root.ID - 1, (await RootObject.GetAsync()).ID);

            Assert.Equal("New Martian", (await TestBO.NewAsync()).Test);
            Assert.Equal("Hello Martians!", (await TestBO.GetAsync(5)).Test);

            // The tool tree keeps its code and lists DOCS and then DOCS-ORDER, whose entry has
            // parent 1 and tool type 11.
            ToolPermTreeCollection tools = ToolPermTreeCollection.Get("ToolPermX");
            Assert.Equal("ToolPermX", tools.Code);
            Assert.Equal(new[] { "DOCS", "DOCS-ORDER" }, tools.Select(t => t.Code));
            Assert.Equal((1, 11, false), (tools[1].IDParent, tools[1].IDToolType, tools[1].ToolPermStock));
        }

        [Fact]
        public void SampleNamesAreWritableOnlyWhileTheRulesAllow()
        {
            RootObject root = RootObject.Get();
            // The name can be set while the ID is below 1. Once IncrementID has raised it to 1,
            // the setter refuses.
            root.Name = "Edited";
            while (root.ID < 1) root.IncrementID();
            Assert.Throws<SecurityException>(() => root.Name = "Refused");

            // For children, an odd ID refuses a new name and an even ID accepts it.
            ChildItem odd = root.ChildItemCollection.First(c => c.ID % 2 != 0);
            Assert.Throws<SecurityException>(() => odd.Name = "Refused");
            ChildItem even = root.ChildItemCollection.First(c => c.ID % 2 == 0);
            even.Name = "Edited";
            Assert.Equal("Edited", even.Name);
        }
    }
}
