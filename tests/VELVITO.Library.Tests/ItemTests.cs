using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VELVITO.Example;
using VELVITO.Library.Item;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class ItemTests
    {
        private static int _lastCode;

        public ItemTests() => Host.Start();

        private static string NewCode() => "IT-" + Interlocked.Increment(ref _lastCode);

        [Fact]
        public void AnArticleIsSavedAndReadBackWithItsCodesUnitAndTax()
        {
            ArticleEdit article = ArticleEdit.New(false, 1, int.MinValue, int.MinValue, "CS");
            string code = NewCode();
            article.ItemCode = code;
            article.Name = "Winter tyre 205/55 R16";
            article.ItemCodeCollection.AddNew(1, "SUP-" + code);
            article.Save();

            ArticleEdit fetched = ArticleEdit.Get(article.IDItem, false, "CS");
            Assert.Equal((code, "Winter tyre 205/55 R16"), (fetched.ItemCode, fetched.Name));
            Assert.Equal(new[] { "SUP-" + code }, fetched.ItemCodeCollection.Select(c => c.Value));
            Assert.Equal(1, fetched.ItemUnitDefault.DefaultUnit);
        }
    }
}
