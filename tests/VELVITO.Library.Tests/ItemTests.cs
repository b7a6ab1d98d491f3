/*
 * Exercises the item catalogue: articles and services are built, saved, read back and changed,
 * then code and bar-code checks, look-ups by code, text and hierarchy, links between items, and
 * conversion between an item's units are checked. The helpers NewArticle, SavedArticle and
 * SavedService give every item a fresh code from one shared counter, so tests never trip over the
 * rule that an item code must not exist twice in a catalogue. Expected values that are not created
 * here, such as hierarchy entries, link units and tax codes, come from data the tests expect to be
 * present after Host.Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AvalancheX;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using VELVITO.Example;
using VELVITO.Library.Item;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Static, so it is shared by every test instance and thread; it is only changed through
        /// Interlocked, so tests running in parallel still draw distinct numbers.
        /// </summary>
        private static int _lastCode;

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so Host.Start runs before every
        /// single test.
        /// </summary>
        public ItemTests() => Host.Start();

        /// <summary>
        /// Interlocked.Increment returns the value after adding one, so the codes run "IT-1",
        /// "IT-2" and so on in call order, and no two calls within a run get the same code.
        /// </summary>
        private static string NewCode() => "IT-" + Interlocked.Increment(ref _lastCode);

        /// <summary>A new article of the main catalogue, in pieces; with <paramref name="piecesPerBox"/> it is bought in boxes too.</summary>
        private static ArticleEdit NewArticle(string name, decimal piecesPerBox = 0)
        {
            ArticleEdit article = ArticleEdit.New(1, false);
            article.ItemCode = NewCode();
            article.Name = name;
            // A zero or negative count leaves the article with its default units untouched.
            if (piecesPerBox > 0)
            {
                // Single throws unless exactly one default unit has ID 5, so the helper fails
                // early if that unit is absent. It gets role 3 and an amount range from 1 to
                // piecesPerBox with an indivisible amount of 1; with 12, one box stands for 12
                // pieces, which PiecesAreConvertedIntoWholeBoxes relies on.
                ItemUnit box = article.ItemUnitDefault.ItemUnitCollection.Single(u => u.IDUnit == 5);
                box.IDUnitRoleList = new List<int> { 3 };
                box.AmountFrom = 1;
                box.AmountTo = piecesPerBox;
                box.IndivisibleAmountItem = 1;
            }
            return article;
        }

        private static ArticleEdit SavedArticle(string name, decimal piecesPerBox = 0)
        {
            ArticleEdit article = NewArticle(name, piecesPerBox);
            // The return value of Save is not kept; callers go on reading IDItem and ItemCode from
            // this same object.
            article.Save();
            return article;
        }

        private static ServiceEdit SavedService(string name)
        {
            ServiceEdit service = ServiceEdit.New(1, false, false);
            service.ItemCode = NewCode();
            service.Name = name;
            service.Save();
            return service;
        }

        // I-1: articles and services with their codes, units and taxes.

        [Fact]
        public void AnArticleIsSavedAndReadBackWithItsCodesUnitsAndTax()
        {
            ArticleEdit article = NewArticle("Winter tyre 205/55 R16", 4);
            // An extra code of type 1, prefixed with "SUP-" so it stays unique with the article's
            // own code; it is checked after reading back and then removed.
            article.ItemCodeCollection.AddNew(1, "SUP-" + article.ItemCode);
            article.Save();

            ArticleEdit fetched = ArticleEdit.Get(article.IDItem);
            Assert.Equal((article.ItemCode, "Winter tyre 205/55 R16"), (fetched.ItemCode, fetched.Name));
            Assert.Equal(new[] { "SUP-" + article.ItemCode }, fetched.ItemCodeCollection.Select(c => c.Value));
            Assert.Equal(1, fetched.ItemUnitDefault.DefaultUnit);
            Assert.Equal(4m, fetched.ItemUnitDefault.ItemUnitCollection.Single(u => u.IDUnit == 5).AmountTo);
            // Only the selected tax entries count, and they are sorted so that the order of the
            // collection does not matter.
            Assert.Equal(new[] { "BASECZ", "BASESK" }, fetched.ItemTaxVATCollection.Where(t => t.Selected).Select(t => t.ItemTaxCode).OrderBy(c => c));
            Assert.True(fetched.IsValidVAT);
            // Removing the only extra code and saving again must delete it in storage, not just in
            // memory, which the fresh Get below checks.
            article.ItemCodeCollection.RemoveAt(0);
            article.Save();
            Assert.Empty(ArticleEdit.Get(article.IDItem).ItemCodeCollection);
            // Result blocks until the asynchronous creation has finished.
            Assert.NotNull(ArticleEdit.NewAsync(1, false).Result.ObjectAttributeTreeCollection);
            DataPortalResult<Article> loaded = null;
            // Get reports through a callback; loaded is read right after the call, so the test
            // expects the callback to have run by then, and a null Error marks success.
            Article.Get((sender, e) => loaded = e, article.IDItem);
            Assert.Equal(("Winter tyre 205/55 R16", null), (loaded.Object?.Name, loaded.Error));

            ItemMeasure measure = ItemMeasure.New(article.IDItem, 1);
            measure.Width = 205m;
            measure.Save();
            Assert.Equal(205m, ItemMeasure.Get(article.IDItem, 1, false).Width);

            // Delete only marks the object; the row disappears on the following Save, which is
            // checked directly in the Item table.
            fetched.Delete();
            fetched.Save();
            Assert.DoesNotContain(Host.Database.Rows("Item"), i => Equals(i["IDItem"], article.IDItem));
        }

        /// <summary>
        /// Each row leaves out one required field; an empty code stays empty, otherwise a fresh
        /// code is drawn, so the missing field is the only broken rule.
        /// </summary>
        [Theory]
        [InlineData("", "Winter tyre", "Item code is required.")]
        [InlineData("CODE", "", "Name is required.")]
        public void AnArticleWithoutCodeOrNameIsNotSaved(string code, string name, string message)
        {
            ArticleEdit article = ArticleEdit.New(1, false);
            article.ItemCode = code == "" ? "" : NewCode();
            article.Name = name;

            var ex = Assert.Throws<AvalancheException>(() => article.Save());
            Assert.Contains(": " + message, ex.Message);
            // IsNew still being true shows that the failed save wrote nothing.
            Assert.True(article.IsNew);
        }

        [Fact]
        public void AnArticlesBarCodeIsKeptAndKnownToOtherItems()
        {
            ArticleEdit article = NewArticle("Tyre pressure sensor");
            ItemBarCode barCode = ItemBarCode.New(article.IDItem, 1, 1, 1);
            barCode.IDBarCodeType = 13;
            barCode.Value = "8594000000013";
            // One bar code is added by Add and the other by AddNew; both must be saved and
            // numbered by Sort 1 and 2 in that order.
            article.ItemUnitDefault.ItemBarCodeCollection.Add(barCode);
            ItemBarCode added = article.ItemUnitDefault.ItemBarCodeCollection.AddNew();
            added.IDBarCodeType = 13;
            added.Value = "8594000000020";
            article.Save();

            Assert.Equal(new[] { ((short)1, "8594000000013"), ((short)2, "8594000000020") },
                ItemUnitDefault.Get(article.IDItem, 2001, 1).ItemBarCodeCollection.Select(b => (b.Sort, b.Value)).OrderBy(b => b.Sort));
            // With int.MinValue as the item to leave out, the saved code is found; passing the
            // article's own ID leaves it out, so the check only reports other items using the
            // code.
            Assert.True(ItemBarCodeExists.Execute(int.MinValue, "8594000000013", 1).Result);
            Assert.False(ItemBarCodeExists.Execute(article.IDItem, "8594000000013", 1).Result);

            // Removing the first bar code and saving must leave just the second one in storage.
            article.ItemUnitDefault.ItemBarCodeCollection.Remove(barCode);
            article.Save();
            Assert.Equal(new[] { "8594000000020" }, ItemUnitDefault.Get(article.IDItem, 2001, 1).ItemBarCodeCollection.Select(b => b.Value));
        }

        [Fact]
        public void ABarCodeWithAWrongCheckDigitIsRefused()
        {
            // By the EAN check digit rule, the first twelve digits 859400000001 give 8+15+9+12+3 =
            // 47 and so check digit 3; ending in 4 must be refused.
            ItemBarCode barCode = ItemBarCode.New(-1, 1, 1, 1);
            barCode.IDBarCodeType = 13;
            barCode.Value = "8594000000014";
            // The rule is broken as soon as the value is set, without any save, and Single proves
            // it is the only broken rule.
            Assert.Equal("Bar code is not a valid EAN code.", barCode.BrokenRulesCollection.Single().Description);
        }

        // I-2: code checks and look-ups.

        [Fact]
        public void ItemCodesExistOnlyForOtherSavedItemsOfTheCatalogue()
        {
            ArticleEdit article = SavedArticle("Valve cap");
            string unused = NewCode();

            // The first row asks for another item with the code, the second leaves out the article
            // itself, the third asks in catalogue 2 and the fourth uses an unused code, so only
            // the first may be true.
            Tuple<string, bool>[] exists = ItemCodeExists.Execute(new[]
            {
                Tuple.Create(article.ItemCode, int.MinValue, 1, new int[0]),
                Tuple.Create(article.ItemCode, article.IDItem, 1, new int[0]),
                Tuple.Create(article.ItemCode, int.MinValue, 2, new int[0]),
                Tuple.Create(unused, int.MinValue, 1, new int[0]),
            });
            Assert.Equal(new[] { true, false, false, false }, exists.Select(e => e.Item2));
        }

        [Fact]
        public void ANewArticleWithAnExistingCodeIsToldSo()
        {
            ArticleEdit existing = SavedArticle("Tyre sealant");
            ArticleEdit article = NewArticle("Tyre sealant 2");
            article.ItemCode = existing.ItemCode;

            // The duplicate is reported as a broken rule right after ItemCode is set, with
            // Information severity rather than an error.
            BrokenRule rule = article.BrokenRulesCollection.Single(r => r.Property == "ItemCode");
            Assert.Equal(("This item code already exists.", RuleSeverity.Information), (rule.Description, rule.Severity));
        }

        [Fact]
        public void ArticlesAreFoundByTheirCodes()
        {
            ArticleEdit first = SavedArticle("Snow chain 13 inch"), second = SavedArticle("Snow chain 15 inch");
            // The second code has type 2 and is saved on the first article only.
            first.ItemCodeCollection.AddNew(2, "PRD-" + first.ItemCode);
            first.Save();

            // The third code was never saved and yields no row, so two IDs come back; they are
            // sorted because the order of the result is not fixed.
            ItemIDByCodeSelectResult[] byCode = ItemIDByCodeSelect.Execute(1, new[] { first.ItemCode, second.ItemCode, NewCode() });
            Assert.Equal(new[] { first.IDItem, second.IDItem }, byCode.Select(r => r.IDItem).OrderBy(id => id));
            // With type 2 given, the "PRD-" code finds the first article while the second
            // article's own code finds nothing.
            Assert.Equal(new[] { first.IDItem }, ItemIDByCodeSelect.Execute(1, new[] { "PRD-" + first.ItemCode, second.ItemCode }, 2).Select(r => r.IDItem));
        }

        [Fact]
        public void TheBrandHierarchyOfACatalogueIsReadAsATree()
        {
            HierarchySelectCollection brands = HierarchySelectCollection.Get(1, 1);
            // Sorting by code makes the comparison independent of the order read; one entry is
            // expected one level below the others.
            Assert.Equal(new[] { ("MICHELIN", 0), ("NOKIAN", 0), ("NOKIAN-WR", 1) }, brands.Select(b => (b.Code, b.Level)).OrderBy(b => b.Code));
        }

        [Fact]
        public void ArticlesAreFoundByTextWithinTheGivenCatalogues()
        {
            // A word unique to this test makes the search hit only these two articles.
            string word = NewCode();
            ArticleEdit first = SavedArticle("Rim cleaner " + word), second = SavedArticle("Rim brush " + word);

            Assert.Equal(new[] { first.IDItem, second.IDItem }, ItemQuickSearch.Execute(word).OrderBy(id => id));
            // Restricting the search to catalogue 2 must find neither article.
            Assert.Empty(ItemQuickSearch.Execute(word, new[] { 2 }));
        }

        [Fact]
        public void ItemInfosAreReadForTheGivenItemsOnly()
        {
            ArticleEdit first = SavedArticle("Wheel bolt"), second = SavedArticle("Wheel nut");
            // A third article is saved but not asked for, so it must not show up among the infos.
            SavedArticle("Wheel lock");

            ItemInfoCollection infos = ItemInfoCollection.Get(new[] { first.IDItem, second.IDItem });
            Assert.Equal(new[] { (first.ItemCode, "Wheel bolt"), (second.ItemCode, "Wheel nut") }, infos.Select(i => (i.ItemCode, i.Name)).OrderBy(i => i.Name));
            // Every info must name the host's user as the contact who created it.
            Assert.All(infos, i => Assert.Equal(Host.IDUser, i.UserCreateInfo.IDContact));
        }

        [Fact]
        public void TheHierarchyPickListIsNarrowedByTextOrByEntry()
        {
            // The text "nok" matches in any letter case; both lists are expected to end with an
            // entry whose code is empty.
            Assert.Equal(new[] { "NOKIAN", "NOKIAN-WR", "" }, ItemHierarchyDial.Get(1, 1, "nok").Select(h => h.HierarchyCode));
            Assert.Equal(new[] { "MICHELIN", "" }, ItemHierarchyDial.Get(1, 1, 103).Select(h => h.HierarchyCode));
        }

        // I-3: links between items.

        [Fact]
        public void AServiceLinkedAsAccessoryIsReadBackWithItsRate()
        {
            ArticleEdit article = SavedArticle("Alloy wheel 16");
            ServiceEdit fitting = SavedService("Wheel fitting");

            ItemLinks links = ItemLinks.Get(article.IDItem, 2001);
            // The link is added to the accessory-service collection with the service's ID; the
            // cast fails if AddNewItemTo returns another type.
            var link = (ItemLink)links.ItemLinkAccessoryServiceCollection.AddNewItemTo(fitting.IDItem, 2020);
            link.AmountTo = 1.5m;
            links.Save();

            ItemLinks fetched = ItemLinks.Get(article.IDItem, 2001);
            // The link must come back only in the service collection and not among the plain
            // accessories.
            Assert.Empty(fetched.ItemLinkAccessoryCollection);
            ItemLink read = fetched.ItemLinkAccessoryServiceCollection.Single();
            Assert.Equal((fitting.ItemCode, "Wheel fitting", 4, 1.5m), (read.CodeItemTo, read.NameItemTo, read.IDUnitTo, read.AmountTo));
            DataPortalResult<Service> loaded = null;
            Service.Get((sender, e) => loaded = e, fitting.IDItem);
            Assert.Equal(("Wheel fitting", null), (loaded.Object?.Name, loaded.Error));

            // Reading the item's links returns one tuple per link, with int.MinValue as its fourth
            // value.
            Assert.Equal(Tuple.Create(article.IDItem, fitting.IDItem, 2020, int.MinValue), ItemsLinksSelect.Execute(new List<int> { article.IDItem }, 10).Single());
            var rate = ItemsLinkRatesSelect.Execute(new List<string> { article.ItemCode }, 1, 10)[article.ItemCode].Single();
            // The rate is looked up by the article's code and carries the linked service's code
            // and the amount 1.5.
            Assert.Equal((fitting.ItemCode, 1m, 1.5m), (rate.Item3, rate.Item2, rate.Item6));

            // Removing the read link from the fetched object and saving must delete it in storage.
            fetched.ItemLinkAccessoryServiceCollection.Remove(read);
            fetched.Save();
            Assert.Empty(ItemLinks.Get(article.IDItem, 2001).ItemLinkAccessoryServiceCollection);
        }

        [Fact]
        public void ALinkAmountThatIsNotAWholeNumberOfUnitsIsRefused()
        {
            ArticleEdit article = SavedArticle("Alloy wheel 17");
            ServiceEdit fitting = SavedService("Wheel balancing");

            ItemLinks links = ItemLinks.Get(article.IDItem, 2001);
            var link = (ItemLink)links.ItemLinkAccessoryServiceCollection.AddNewItemTo(fitting.IDItem, 2020);
            // 1.3 lies between the multiples 1.25 and 1.5 of the 0.25 step, so it breaks the rule
            // at once and the save below throws.
            link.AmountTo = 1.3m;

            Assert.Equal("The quantity must be a multiple of 0.25.", link.BrokenRulesCollection.Single().Description);
            Assert.Throws<AvalancheException>(() => links.Save());
        }

        [Fact]
        public void LinkUnitsAreTheItemsOwnOrThoseOfItsType()
        {
            ArticleEdit article = SavedArticle("Tyre valve cap", 10);

            Assert.Equal(new[] { "box", "pcs" }, ItemLinkUnitCollection.Get(article.IDItem).Select(u => u.Name).OrderBy(n => n));
            // With int.MinValue as item and 2020 as its type, the units of that type are read: one
            // hour unit that can be split into quarters.
            Assert.Equal(new[] { ("hour", 0.25m) }, ItemLinkUnitCollection.Get(int.MinValue, 2020).Select(u => (u.Name, u.IndivisibleAmount)));
        }

        [Fact]
        public void HierarchyRolesAreReadFromALinkSummary()
        {
            // The summary yields the role IDs 1 and 2, in that order.
            Assert.Equal(new[] { 1, 2 }, ItemLinkCollection.GetRolesFromMatch("BRAND:NOKIAN | SEASON:Z, BRAND:KLEBER & SIZE:16"));
        }

        // I-4: conversion between an item's units.

        [Fact]
        public void PiecesAreConvertedIntoWholeBoxes()
        {
            ArticleEdit article = SavedArticle("Tyre valve", 12);

            decimal pieces = 30;
            // 30 pieces make 2.5 boxes of 12, which is rounded up to 3 whole boxes, and pieces is
            // rewritten through ref to 36, the amount that 3 boxes hold.
            Assert.Equal(3m, ItemUnitCalc.ConvertUnit(article.IDItem, ref pieces, 1, 5));
            Assert.Equal(36m, pieces);
            // 13 pieces, just over one box of 12, round up to 2 boxes when converted to the unit
            // with role 3.
            Assert.Equal(2m, ItemUnitCalc.ConvertUnit(new ItemUnitIDData(article.IDItem, 13, 1), idUnitRoleTo: 3));
        }

        [Fact]
        public void AConversionWithoutSourceUnitOrRoleIsRefused()
        {
            // With int.MinValue as source unit and no source role, the conversion throws
            // ArgumentNullException instead of returning a result.
            var ex = Assert.Throws<ArgumentNullException>(() => ItemUnitCalc.ConvertUnit(new ItemUnitIDData(1, 5m, int.MinValue, 2)));
            Assert.Contains("IDUnitFrom or IDUnitRoleFrom must be specified in whole list.", ex.Message);
        }
    }
}
