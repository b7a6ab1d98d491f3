/*
 * Tests of price search over a branch's scope of contacts: ranking of value types, discounts and
 * surcharges turned into net prices, denied types and roles, a swappable search provider, editing
 * prices with VAT, reading value types per owner, and supplier catalogue presets. Most calls pass
 * the scope of contact 5100 built by Branch, and results are keyed either by article ID or by an
 * (article, value role) tuple. Expected numbers come from the data Host.Start sets up; several
 * tests write to it, through Update or a direct insert. Tests that replace static state, the
 * provider or the current user, put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX;
using AvalancheX.Components;
using VELVITO.Example;
using VELVITO.Library.PriceList;
using VELVITO.Library.Purchase;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class PriceTests
    {
        public PriceTests() => Host.Start();

        /// <summary>
        /// An expression-bodied property, so every use builds a new scope for contact 5100 instead
        /// of sharing one instance.
        /// </summary>
        private static PriceSearchScopeCollection Branch => PriceSearch.SearchScopeForContact(5100);

        [Fact]
        public void SalePricesOfBranchAreRankedAndDiscountsBecomePrices()
        {
            // Each tuple is (article, value role); the result dictionary uses the same tuples as
            // keys.
            var prices = PriceSearch.SearchActualNettoByRole(new List<Tuple<int, int>> { Tuple.Create(7001, 10), Tuple.Create(7002, 10) }, Branch);

            // 7001: the branch's 15 % discount off the central list price 1999, rounded to whole crowns.
            Assert.Equal(1699m, prices[Tuple.Create(7001, 10)].Value);
            Assert.Equal(1999m, prices[Tuple.Create(7001, 10)].ListPrice);
            // 7002: the branch's own price outranks the central list price (its lower price of zone 20 is not searched).
            Assert.Equal(1000m, prices[Tuple.Create(7002, 10)].Value);
        }

        [Fact]
        public void DeniedValueTypesAndContactRolesAreLeftOut()
        {
            // Without the discount (type 3) 7001 costs its list price.
            Dictionary<int, PriceSearchValueRole> prices = PriceSearch.SearchActualNettoByRole(new List<int> { 7001, 7002 }, 10, Branch, new List<int> { 3 });
            Assert.Equal(new[] { 1999m, 1000m }, new[] { prices[7001].Value, prices[7002].Value });

            // Denying the supplier 6001 leaves out its purchase price, not the branch's surcharged sale price.
            var byRole = PriceSearch.SearchActualNettoByRole(new List<Tuple<int, int>> { Tuple.Create(7004, 100), Tuple.Create(7004, 10) }, Branch,
                PriceSearch.SearchContactRoleCollection(6001), 1);
            Assert.Equal(new[] { Tuple.Create(7004, 10) }, byRole.Keys);
            Assert.Equal(1100m, byRole[Tuple.Create(7004, 10)].Value);
        }

        [Fact]
        public void DiscountWithoutListPriceIsDroppedAndSurchargeIsAddedToPurchasePrice()
        {
            Dictionary<int, PriceSearchValueRole> prices = PriceSearch.SearchActualNettoByRole(new List<int> { 7003, 7004 }, 10, Branch);

            Assert.False(prices.ContainsKey(7003));
            // 1100 is the purchase price of 1000, checked at the end of this test, plus the
            // branch's surcharge of 100.
            Assert.Equal(1100m, prices[7004].Value);
            // The branch's price of 7003 given to the customer 5200 is found for that partner only.
            Assert.Equal(880m, PriceSearch.SearchActualNettoByRole(new List<int> { 7003, 7004 }, 10, Branch, idContactPartner: 5200)[7003].Value);
            Assert.Equal(1000m, PriceSearchSurchargeDataCollection.Get(Branch, new List<int> { 7004 }).Single().PriceToSurcharge);
        }

        [Fact]
        public void PricesByValueType()
        {
            var prices = PriceSearch.SearchActualNettoByType(new List<Tuple<int, int>> { Tuple.Create(7001, 300), Tuple.Create(7002, 300) }, Branch);

            Assert.Equal(new[] { 1999m, 1500m }, new[] { prices[Tuple.Create(7001, 300)].Value, prices[Tuple.Create(7002, 300)].Value });
        }

        [Theory]
        [InlineData(6001, 1000)]
        [InlineData(6002, null)]
        public void PurchasePriceOfSupplier(int idSupplier, int? expected)
        {
            // Returns null when the supplier has no purchase price for the article, which the
            // nullable cast turns into null for supplier 6002.
            PriceSearchValueRole price = PriceSearch.SearchActualNettoPurchaseForSupplier(7004, Branch, PriceSearch.SearchContactRoleCollection(idSupplier));

            Assert.Equal(expected, (int?)price?.Value);
        }

        [Fact]
        public void ScopeOfPriceListAndOfContacts()
        {
            Assert.Equal(1400m, PriceSearch.SearchActualNettoByRoleForPriceList(new List<int> { 7002 }, 10, 5104)[7002].Value);
            // The scope of 5105 weighs the branch 4 (its prices are stored with 1): the branch's discount off the central list price.
            PriceSearchValueRole price = PriceSearch.SearchActualNettoByRoleForPriceList(new List<int> { 7001 }, 10, 5105)[7001];
            Assert.Equal((1699m, 1999m, 4), (price.Value, price.ListPrice, price.ContactWeight));

            Dictionary<int, PriceSearchScopeCollection> scopes = PriceSearch.SearchScopeForContact(new List<int> { 5100, 5200 });
            // The branch's scope also covers 5000 and supplier 6001, while 5200's scope holds only
            // itself.
            Assert.Equal(new[] { 5000, 5100, 6001 }, scopes[5100].Select(s => s.IDContact).OrderBy(c => c));
            Assert.Equal(new[] { 5200 }, scopes[5200].Select(s => s.IDContact));
        }

        [Fact]
        public void CalculationDefinitionOfArticle()
        {
            var details = PriceSearch.SearchActualCalcDefDetailValueType(new List<Tuple<int, int>> { Tuple.Create(7001, 10) }, Branch);

            Assert.Equal(Tuple.Create(10107, 1), details[Tuple.Create(7001, 10)]);
        }

        private sealed class FixedMarginProvider : IPriceSearchProvider
        {
            /// <summary>
            /// Ignores every filter and answers each requested (article, role) pair; IDArticle /
            /// 10m is what the test reads back as Value, so 7001 gives 700.1.
            /// </summary>
            public Dictionary<Tuple<int, int>, PriceSearchValueRole> SearchByRole(PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, int idPriceListZone,
                PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied,
                Dictionary<int, decimal> priceScopeParams, int idContactPartner, int idOrderingType, int idCurrency)
            {
                return priceSearchValueParamCollection.ToDictionary(p => Tuple.Create(p.IDArticle, p.IDPriceListValueRole),
                    p => PriceSearchValueRole.Get(1, p.IDArticle, 1, p.IDArticle / 10m, p.IDPriceListValueRole, 1, decimal.MinValue, int.MinValue));
            }
        }

        [Fact]
        public void RegisteredProviderAnswersRoleSearch()
        {
            // Registration is process-wide, so finally registers null again; otherwise later tests
            // would get this provider's made-up prices.
            PriceSearch.RegisterProvider(new FixedMarginProvider());
            try
            {
                Assert.Equal(700.1m, PriceSearch.SearchActualNettoByRole(new List<int> { 7001 }, 10, Branch)[7001].Value);
            }
            finally
            {
                PriceSearch.RegisterProvider(null);
            }
        }

        [Fact]
        public void EditedPriceIsSavedAndFound()
        {
            // The last two arguments make the details editable and set a VAT rate of 0.21, which
            // drives the incl-VAT value below.
            PriceListItemDetailCollection details = PriceListItemDetailCollection.Get(5100, 7005, DateTimeSupport.CESTToday, "Tyre", true, 0.21m);
            PriceListItemDetail branchPrice = details.Single(d => d.Editable);
            // Setting the net value recomputes the gross: 1100 × 1.21 = 1331.
            branchPrice.ValueExclVAT = 1100m;
            Assert.Equal(1331m, branchPrice.ValueInclVAT);
            // Update writes the change; both the detail reload and the price search below must
            // then see 1100.
            details.Update();

            Assert.Equal(1100m, PriceListItemDetailCollection.Get(5100, 7005, DateTimeSupport.CESTToday, "Tyre").Single(d => d.Editable).Value);
            Assert.Equal(1100m, PriceSearch.SearchActualNettoByRole(new List<int> { 7005 }, 10, Branch)[7005].Value);
        }

        [Fact]
        public void DetailsShowPricesWithAndWithoutVATInPriorityGroups()
        {
            PriceListItemDetailCollection details = PriceListItemDetailCollection.Get(5100, 7005, DateTimeSupport.CESTToday, "Tyre");

            PriceListItemDetail listPrice = details.Single(d => d.IDPriceListValueType == 300);
            // List price 2000 net becomes 2420 gross, the same 21 % as in the edit test.
            Assert.Equal(new[] { 2420m, 2000m }, new[] { listPrice.ValueInclVAT, listPrice.ValueExclVAT });
            Assert.Equal(new[] { 0, 1 }, details.OrderBy(d => d.Priority).Select(d => d.PriorityGroup));
            // The list price is not editable, so its setter throws SecurityException.
            Assert.Throws<System.Security.SecurityException>(() => listPrice.ValueInclVAT = 2500m);
        }

        [Fact]
        public async System.Threading.Tasks.Task ValueTypesAreRead()
        {
            // The async and sync reads must return the same codes in the same order.
            PriceListValueTypeCollection types = await PriceListValueTypeCollection.GetAsync("PriceListValueTypeX");
            Assert.Equal(new[] { "PRICE", "DISCOUNT", "SURCHARGE", "LIST" }, types.Select(t => t.Code));
            Assert.Equal(types.Select(t => t.Code), PriceListValueTypeCollection.Get("PriceListValueTypeX").Select(t => t.Code));

            PriceListValueType price = types.Single(t => t.Code == "PRICE");
            Assert.True(price.HasVAT && price.IsEditable);
            Assert.False(types.Single(t => t.Code == "DISCOUNT").HasVAT);
            Assert.False(types.Single(t => t.Code == "DISCOUNT").IsEditable);
            // Another owner's value type is not read.
            Host.Database.Insert("PriceListValueType", new Dictionary<string, object> { ["IDPriceListValueType"] = 901, ["Code"] = "OTHER", ["IDOwner"] = Host.IDOwner + 1, ["IsSystem"] = false });
            Assert.DoesNotContain("OTHER", (await PriceListValueTypeCollection.GetAsync("PriceListValueTypeX")).Select(t => t.Code));
        }

        [Theory]
        [InlineData(6001, int.MinValue, "MICHELIN")]
        [InlineData(6001, 6002, "MICHELIN-B2B")]
        [InlineData(6999, int.MinValue, "")]
        public void SupplierCataloguePreset(int idSupplier, int idMediator, string hierarchyCode)
        {
            SupplierItemBySupplierSelect.SupplierItemBySupplierSelectResult result = SupplierItemBySupplierSelect.Execute(idSupplier, idMediator);

            Assert.Equal(hierarchyCode, result.HierarchyCode);
            // An unknown supplier gives an empty hierarchy code, and HasResult(1) is then false.
            Assert.Equal(hierarchyCode != "", result.HasResult(1));
        }

        // The preset is the owner's: a user whose ID differs from the owner's still reads it.
        [Fact]
        public void SupplierPresetIsReadForTheUsersOwner()
        {
            // ApplicationContext.User is shared state, so it is saved here and restored in finally
            // whether or not the assertion passes.
            AvalanchePrincipal host = ApplicationContext.User;
            // User ID 77 differs from the owner ID, while owner and branch are those of Host.
            ApplicationContext.User = new AvalanchePrincipal(new AvalancheIdentity(77, Host.IDOwner, Host.IDBranch));
            try
            {
                Assert.True(SupplierItemBySupplierSelect.Execute(6001).HasResult(1));
            }
            finally
            {
                ApplicationContext.User = host;
            }
        }
    }
}
