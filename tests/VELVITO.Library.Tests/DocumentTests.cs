/*
 * Exercises sales documents end to end: each test builds an OrderOut in memory through NewDocument
 * or ForCustomer, which both hand their lines to WithLines, then usually saves it, fetches it back
 * by IDDoc and checks lines, totals, VAT, advances, payments, dates or browser results. Saving
 * returns the stored object, so tests reassign or cast the result of Save before reading its
 * IDDoc. All tests share one database through Host, and several add debt to the same company
 * customer. For that reason, customer statistics are compared against a snapshot taken before the
 * invoice rather than against fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Services;
using VELVITO.Example;
using VELVITO.Library.Common;
using VELVITO.Library.Doc;
using VELVITO.Library.Sale;
using VELVITO.Library.Store;
using Xunit;

namespace VELVITO.Library.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so the constructor below runs before each one.
    /// </summary>
    public class DocumentTests
    {
        /// <summary>
        /// Starts the host before each test, because the helpers and tests read Host.IDBranch,
        /// Host.IDOwner and Host.Database.
        /// </summary>
        public DocumentTests() => Host.Start();

        /// <summary>A new document of the type for the anonymous customer with one line per (item, amount, unit price incl. VAT).</summary>
        private static OrderOut NewDocument(int idDocType, params (int IDItem, decimal Amount, decimal PriceUnitInclVAT)[] lines)
        {
            // The anonymous variant uses the four-argument OrderOut.New; ForCustomer differs only
            // in the extra customer arguments.
            return WithLines(OrderOut.New(idDocType, Host.IDBranch, Host.IDOwner, 10), lines);
        }

        /// <summary>The same for the company customer 5001 (credit 10 000 CZK, 14 days' payment, example/Data/Documents.cs).</summary>
        private static OrderOut ForCustomer(int idDocType, params (int IDItem, decimal Amount, decimal PriceUnitInclVAT)[] lines)
        {
            return WithLines(OrderOut.New(idDocType, Host.IDBranch, Host.IDOwner, 10, 5001, int.MinValue), lines);
        }

        /// <summary>
        /// Adds the lines to the given document in their order and returns that same document. An
        /// empty array leaves it without lines, which several tests use to read a customer's
        /// statistics or to get an empty document.
        /// </summary>
        private static OrderOut WithLines(OrderOut document, (int IDItem, decimal Amount, decimal PriceUnitInclVAT)[] lines)
        {
            foreach (var line in lines)
            {
                // Each tuple becomes a new flow for its item, whose amount and unit price incl.
                // VAT are then set.
                OrderOutFlow flow = document.FlowCollection.AddNew(line.IDItem);
                flow.Amount = line.Amount;
                flow.PriceUnitInclVAT = line.PriceUnitInclVAT;
            }
            return document;
        }

        [Fact]
        public void OrderWithLinesIsSavedAndFetchedBack()
        {
            // Both items are at 21 %: 4 x 2420 = 9680 and 2 x 3025 = 6050, so the order totals
            // 15730 incl. VAT and 15730 / 1.21 = 13000 excl. VAT.
            OrderOut order = NewDocument(10013, (9001, 4, 2420m), (9002, 2, 3025m));
            // The first flow is item 9001 because lines are added in order; the note is checked by
            // item after the fetch.
            order.FlowCollection.First().FlowNote = "Winter set";
            // Save returns the stored document, whose IDDoc is used to fetch a fresh copy.
            order = (OrderOut)order.Save();

            OrderOut fetched = OrderOut.Get(order.IDDoc);
            Assert.Equal("Winter set", fetched.FlowCollection.Single(f => f.IDItem == 9001).FlowNote);
            // Flows are ordered by item so the check does not depend on the order in which they
            // are fetched.
            Assert.Equal(new[] { (9001, 4m, 9680m), (9002, 2m, 6050m) }, fetched.FlowCollection.Select(f => (f.IDItem, f.Amount, f.PriceTotalInclVAT)).OrderBy(f => f.Item1));
            Assert.Equal((15730m, 13000m), (fetched.PriceTotalInclVAT, fetched.PriceTotalExclVAT));

            // A line taken out of the saved order is gone from it and from its totals.
            fetched.FlowCollection.Single(f => f.IDItem == 9002).DeleteFlow();
            // A removed line text is gone too.
            FlowTextCollection texts = fetched.FlowCollection.Single(f => f.IDItem == 9001).FlowTextCollection;
            // The line's only text is the note set before the first save, so removing it empties
            // FlowNote after reloading.
            texts.Remove(texts.Single());
            fetched.Save();
            OrderOut shorter = OrderOut.Get(order.IDDoc);
            // Only item 9001 remains: 9680 incl. VAT and 9680 / 1.21 = 8000 excl. VAT, with an
            // empty note.
            Assert.Equal((9001, 9680m, 8000m, ""), (shorter.FlowCollection.Single().IDItem, shorter.PriceTotalInclVAT, shorter.PriceTotalExclVAT, shorter.FlowCollection.Single().FlowNote));
        }

        [Theory]
        [InlineData(10013)]
        [InlineData(10010)]
        public void DocumentForCustomerIsSavedWithItsTermsAndNote(int idDocType)
        {
            // The same lines are used for both document types: 2 x 2420 = 4840 and 3 x 112 = 336,
            // together 5176.
            OrderOut order = (OrderOut)ForCustomer(idDocType, (9001, 2, 2420m), (9003, 3, 112m)).Save();

            OrderOut fetched = OrderOut.Get(order.IDDoc);
            (int, int, int, int, int, decimal, decimal) Terms(OrderOut o) => (o.Customer.IDContact, o.DocBizCond.IDDoc, o.DocBizCond.IDCurrency, o.DocBizCond.IDPaymentType, o.DocBizCond.IDPayType, o.DocBizCond.Credit, o.PriceTotalInclVAT);
            // The business conditions carry the document's own IDDoc and the customer's terms,
            // including the 10000 credit.
            Assert.Equal((5001, order.IDDoc, 1, 2, 1, 10000m, 5176m), Terms(fetched));
            // The in-memory saved object and the fetched copy must agree on every term.
            Assert.Equal(Terms(order), Terms(fetched));
            Assert.Equal(new[] { (9001, 2m, 4840m), (9003, 3m, 336m) }, fetched.FlowCollection.Select(f => (f.IDItem, f.Amount, f.PriceTotalInclVAT)).OrderBy(f => f.Item1));
            // 4840 x 0.1736 = 840.22 VAT (base 3999.78) at 21 %, 336 x 0.1071 = 35.99 (300.01) at 12 %.
            Assert.Equal(new[] { (0.21m, 3999.78m, 840.22m), (0.12m, 300.01m, 35.99m) },
                fetched.DocVATCollection.Select(v => (v.TaxVATRate, v.VATBase, v.VATValue)).OrderByDescending(v => v.TaxVATRate));

            // The note is changed on the fetched copy and saved again, so an update of an existing
            // document is checked as well.
            fetched.DocNote = "Deliver after 2 pm";
            fetched.Save();
            Assert.Equal("Deliver after 2 pm", OrderOut.Get(order.IDDoc).DocNote);
        }

        [Fact]
        public void SavedOrderHasItsVATPerRate()
        {
            // VAT taken out of each line's total incl. VAT by the rate's share rounded to 4 places, VAT to cents, base = rest:
            // 2420.40 x 0.1736 = 420.18 (base 2000.22) and 3025 x 0.1736 = 525.14 (2499.86) at 21 %, 336.39 x 0.1071 = 36.03
            // (300.36) at 12 %.
            OrderOut order = (OrderOut)NewDocument(10013, (9001, 2, 1210.20m), (9002, 1, 3025m), (9003, 3, 112.13m)).Save();

            // The VAT split is checked on a fetched copy, after saving has stored it.
            OrderOut fetched = OrderOut.Get(order.IDDoc);
            // A line reported as inserted without its document is only recalculated itself.
            ServiceProvider.GetService<IDocBizService>().FlowInserted(null, fetched.FlowCollection.First());
            // Item 9001 is 2 x 1210.20 = 2420.40 and item 9003 is 3 x 112.13 = 336.39, the inputs
            // of the worked VAT above.
            Assert.Equal(new[] { (9001, 2000.22m, 420.18m), (9002, 2499.86m, 525.14m), (9003, 300.36m, 36.03m) },
                fetched.FlowCollection.Select(f => (f.IDItem, f.VATBase, f.VATValue)).OrderBy(f => f.IDItem));
            // Per-rate sums: 2000.22 + 2499.86 = 4500.08 base and 420.18 + 525.14 = 945.32 VAT
            // under IDTaxVAT 1.
            Assert.Equal(new[] { (1, 0.21m, 4500.08m, 945.32m), (2, 0.12m, 300.36m, 36.03m) },
                fetched.DocVATCollection.Select(v => (v.IDTaxVAT, v.TaxVATRate, v.VATBase, v.VATValue)).OrderBy(v => v.IDTaxVAT));
        }

        [Fact]
        public void LineWithoutPriceIsNotSaved()
        {
            // A zero unit price is only refused at save time, so building the document does not
            // throw.
            OrderOut order = NewDocument(10013, (9001, 1, 0m));

            // Any exception type is accepted; only the message text is pinned.
            Exception refused = Assert.ThrowsAny<Exception>(() => order.Save());
            Assert.Contains("The unit price cannot be zero.", refused.Message);
        }

        [Fact]
        public void DeletedOrderIsGone()
        {
            // The order is saved and fetched back, so the deletion works on a stored document.
            OrderOut order = OrderOut.Get(((OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save()).IDDoc);

            // Delete only marks the document; the following Save removes it, after which Get
            // throws.
            order.Delete();
            order.Save();

            Assert.ThrowsAny<Exception>(() => OrderOut.Get(order.IDDoc));
        }

        [Fact]
        public async System.Threading.Tasks.Task SavedOrderIsClosed()
        {
            OrderOut order = OrderOut.Get(((OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save()).IDDoc);
            // The version is taken before closing, because closing must raise it by exactly one.
            int version = order.Version;

            // The closed state is checked on a freshly fetched copy.
            await order.Close();

            OrderOut closed = OrderOut.Get(order.IDDoc);
            Assert.Equal((true, version + 1), (closed.IsClosed, closed.Version));
        }

        [Fact]
        public async System.Threading.Tasks.Task CloseRefusesUnsavedChangesAndAnEmptyDocument()
        {
            OrderOut order = OrderOut.Get(((OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save()).IDDoc);
            // Changing an amount without saving leaves the order with unsaved changes, which Close
            // refuses.
            order.FlowCollection.First().Amount = 3;
            // A document saved without lines may not be closed either, and it gives a different
            // message.
            OrderOut empty = OrderOut.Get(((OrderOut)NewDocument(10013).Save()).IDDoc);

            Assert.Equal("Cannot close unsaved document.", (await Assert.ThrowsAsync<InvalidOperationException>(() => order.Close())).Message);
            Assert.Equal("Cannot close document.", (await Assert.ThrowsAsync<InvalidOperationException>(() => empty.Close())).Message);
            Assert.False(empty.CanCloseDocInTask());
        }

        [Fact]
        public void CashTotalIsRoundedToWholeCrowns()
        {
            // A simple invoice is paid in cash: 2 x 1210.20 = 2420.40 is rounded to 2420; the -0.40 without VAT is rounded as
            // document totals are (role 1011), once.
            OrderOut invoice = NewDocument(10011, (9001, 2, 1210.20m));

            // The rounding excl. VAT is computed by the same PriceRoundDial call on -0.40 / 1.21,
            // so the expected value is not hard-coded.
            Assert.Equal((2420m, -0.40m, PriceRoundDial.Round(1, 1011, -0.40m / 1.21m)), (invoice.PriceTotalInclVAT, invoice.PriceTotalRoundInclVAT, invoice.PriceTotalRoundExclVAT));
        }

        [Fact]
        public void StaffDiscountIsSharedByTheLines()
        {
            OrderOut order = NewDocument(10013, (9001, 4, 2420m), (9002, 2, 3025m));

            // A 10 % staff discount lowers each line: 9680 becomes 8712 and 6050 becomes 5445.
            // That gives 14157 in total, and 15730 - 14157 = 1573 is the discount.
            order.DiscountPriceTotalSTAFFRate = 10;

            Assert.Equal(new[] { 8712m, 5445m }, order.FlowCollection.OrderBy(f => f.IDItem).Select(f => f.PriceTotalInclVAT));
            Assert.Equal((14157m, 1573m), (order.PriceTotalInclVAT, order.DiscountPriceTotalInclVATSTAFF));
        }

        [Fact]
        public void DispatchAdvancesShareTheTotal()
        {
            OrderOut dispatch = NewDocument(10003, (9001, 4, 2420m));

            // The suggestion returns the document total 4 x 2420 = 9680 and splits it over the
            // requested advances.
            Assert.Equal(9680m, dispatch.SuggestFlowForAdvance(new[] { 6000m, 8000m }));
            dispatch = (OrderOut)dispatch.Save();

            // The advance rows are read from the stored document by their kind.
            var advances = FlowForDebtPaymentCollection.Get(new[] { "FLOWFORADVANCE" }, dispatch.IDDoc);
            // The first advance keeps 6000, and the second is cut from 8000 to the 9680 - 6000 =
            // 3680 that is left.
            Assert.Equal(new[] { 6000m, 3680m }, advances.OrderBy(a => a.RowNumber).Select(a => a.Price));
        }

        [Fact]
        public void AdvancesPerVATRateShareTheCashRounding()
        {
            // 112.13 at 12 % and 1210.20 at 21 % paid in cash come to 1322; the -0.33 is shared in cents, the last rate takes the rest.
            OrderOut dispatch = OrderOut.New(10003, Host.IDBranch, Host.IDOwner, 10, 5001, int.MinValue);
            // Pay type 2 makes the document cash-paid, so the total is rounded to whole crowns.
            dispatch.DocBizCond.IDPayType = 2;
            // The 12 % line comes first, so the 21 % line is last and absorbs the rounding
            // remainder.
            foreach (var (item, price) in new[] { (9003, 112.13m), (9001, 1210.20m) })
            {
                OrderOutFlow line = dispatch.FlowCollection.AddNew(item);
                line.Amount = 1;
                line.PriceUnitInclVAT = price;
            }

            // The lines give 112.13 + 1210.20 = 1322.33, and the suggested total is rounded to
            // 1322.
            Assert.Equal(1322m, dispatch.SuggestFlowForAdvance());
            // IDTaxVAT 2 is the 12 % rate and 1 the 21 % rate: 112.13 - 0.03 = 112.10, and 1210.20
            // - 0.30 = 1209.90 takes the rest.
            Assert.Equal(new[] { (2, 112.10m), (1, 1209.90m) }, dispatch.FlowForDebtPaymentCollection.Select(a => (a.IDTaxVAT, a.Price)));
        }

        [Fact]
        public void AppliedAdvanceLowersTheDebt()
        {
            OrderOut invoice = NewDocument(10011, (9001, 1, 2420m));
            // The applied advance has a Price of 1000, as the next test shows for the same
            // arguments.
            FlowForAdvanceApply apply = FlowForAdvanceApply.New(777, invoice.IDDoc, invoice.FlowForDebtPaymentCollection.GetNewRowNumber(), 1, 0.21m, 1000m, -1500m);
            invoice.FlowForDebtPaymentCollection.AddNew(apply);
            // The applied line's total incl. VAT is the negated price, -1000, which lowers the
            // document total.
            apply.PriceTotalInclVAT = -apply.Price;
            Assert.True(invoice.CanCancelAdvanceApply());

            OrderOut fetched = OrderOut.Get(((OrderOut)invoice.Save()).IDDoc);

            // The document total becomes 2420 - 1000 = 1420, and the debt equals it.
            Assert.Equal((1420m, 1420m), (fetched.PriceTotalInclVAT, fetched.FlowForDebtPriceTotal));
            // After saving, the debt-payment rows hold the applied 1000 under object type 20040
            // and the remaining 1420 under 20050.
            Assert.Equal(new[] { (20040, 1000m), (20050, 1420m) }, fetched.FlowForDebtPaymentCollection.Select(f => (f.IDObjectType, f.Price)).OrderBy(f => f.IDObjectType));
        }

        [Fact]
        public void ApplyingMoreThanTheAdvanceLeftIsRefused()
        {
            // The document ID -1 refers to no stored document; the rule is checked on the object
            // alone.
            FlowForAdvanceApply apply = FlowForAdvanceApply.New(777, -1, 1, 1, 0.21m, 1000m, -1500m);

            // Setting 1600 breaks the rule immediately, before any save.
            apply.PriceNew = 1600m;

            Assert.Equal(new[] { "The applied amount exceeds the remaining advance or would become negative." }, apply.BrokenRulesCollection.Select(r => r.Description));
            // Rolled back, nothing is pending: the remaining advance stays as it was.
            decimal rest = apply.PriceAdvanceBlockRest;
            // After the rollback, commit has nothing pending, so Price stays 1000 and the
            // remaining advance is unchanged.
            apply.RollbackPriceNew();
            apply.CommitPriceNew();
            Assert.Equal((1000m, rest), (apply.Price, apply.PriceAdvanceBlockRest));
        }

        // D-4: the database keeps a payment's debts with the opposite sign; a payment taken out is cancelled by a negated copy.
        [Fact]
        public void CancelledPaymentGivesTheDebtBack()
        {
            // The invoice for 3 x 2420 = 7260 is saved first, so it is already part of the
            // customer's debt.
            OrderOut invoice = (OrderOut)ForCustomer(10011, (9001, 3, 2420m)).Save();
            // An empty document for the same customer is used to read the customer's current debt,
            // which includes this invoice.
            decimal debt = ForCustomer(10010).DocBizCond.PriceDebt;
            // The saved invoice has a single debt row, and the payment below refers to it.
            int idDebt = FlowForDebtPaymentCollection.Get(new[] { "FLOWFORDEBT" }, invoice.IDDoc).Single().ID;
            // The payment is written straight into the database as a flow of object type 20060
            // with row number 2. Its FlowPayment row pays 2000 toward the debt and lists that debt
            // with the opposite sign.
            Host.Database.Insert("Flow", new Dictionary<string, object> { ["IDFlow"] = 90100, ["IDDoc"] = invoice.IDDoc, ["IDObjectType"] = 20060, ["RowNumber"] = 2 });
            Host.Database.Insert("FlowPayment", new Dictionary<string, object> { ["IDFlowDebt"] = 90101, ["IDFlow"] = 90100, ["IDAccount"] = 1, ["IDAccountType"] = 10, ["IDAccountTarget"] = int.MinValue,
                ["IDLoanCompanyProduct"] = int.MinValue, ["IDCurrency"] = 1, ["Price"] = 2000m, ["FlowAffectedList"] = FlowDebtInfo.FormatToXml(new[] { new FlowDebtInfo(idDebt, 1, -2000m) }) });

            // Fetching the invoice loads the inserted payment with it.
            OrderOut paid = OrderOut.Get(invoice.IDDoc);
            // The payment leaves 7260 - 2000 = 5260 to pay and lowers the customer's debt by 2000.
            Assert.Equal((2000m, 5260m, debt - 2000m), (paid.FlowPaymentCollection.Single().PriceTotal, paid.PaymentLeftPriceTotal, paid.DocBizCond.PriceDebt));
            // Removing the payment and saving keeps the original and adds its negated copy, so
            // both rows remain afterwards.
            paid.FlowPaymentCollection.Remove(paid.FlowPaymentCollection.Single());
            paid.Save();

            OrderOut cancelled = OrderOut.Get(invoice.IDDoc);
            Assert.Equal(new[] { 2000m, -2000m }, cancelled.FlowPaymentCollection.Select(p => p.PriceTotal));
            // The two payment rows cancel out: 7260 is left to pay again, and the customer's debt
            // returns to its earlier value.
            Assert.Equal((7260m, debt), (cancelled.PaymentLeftPriceTotal, cancelled.DocBizCond.PriceDebt));
        }

        [Fact]
        public void DebtListKeepsItsValuesThroughXml()
        {
            // The second entry passes the two optional IDs, while the first leaves them at their
            // defaults, so both forms are round-tripped.
            var debts = new[] { new FlowDebtInfo(5, 1, 120.50m), new FlowDebtInfo(6, 2, -3m, 44, 45) };

            // The list is formatted to XML and parsed back, and all five fields must come out
            // unchanged.
            FlowDebtInfo[] parsed = FlowDebtInfo.ParseFromXml(FlowDebtInfo.FormatToXml(debts));

            Assert.Equal(debts.Select(d => (d.IDFlow, d.IDCurrency, d.Price, d.IDFlowDebt, d.IDFlowDebtSource)),
                parsed.Select(d => (d.IDFlow, d.IDCurrency, d.Price, d.IDFlowDebt, d.IDFlowDebtSource)));
        }

        [Fact]
        public void DocumentDateIsSetAndCleared()
        {
            OrderOut order = (OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save();
            var validity = new DateTime(2026, 12, 24);

            // Date type 10040 is the one read back as ValidityDate.
            DocDateUpdate.Execute(order.IDDoc, 10040, validity);
            Assert.Equal(validity, OrderOut.Get(order.IDDoc).DocDateCollection.ValidityDate);

            // Calling without a date clears it, and the date then reads as DateTime.MinValue.
            DocDateUpdate.Execute(order.IDDoc, 10040);
            Assert.Equal(DateTime.MinValue, OrderOut.Get(order.IDDoc).DocDateCollection.ValidityDate);
        }

        // D-5: a VAT date may be set from the first of this month, or of the previous one up to the branch's 15th day.
        [Fact]
        public void VATDateMayChangeOnlyInAnOpenMonth()
        {
            OrderOut order = (OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save();
            // today.AddDays(1 - today.Day) is the first of this month; for example, on the 17th it
            // moves back 16 days. AddMonths(-1) then gives the first of the previous month.
            DateTime today = AvalancheX.Components.DateTimeSupport.CESTToday, previousMonth = today.AddDays(1 - today.Day).AddMonths(-1);

            // Today is allowed and three months back is refused. The 21st of the previous month is
            // allowed only while today's day is at most 15.
            Assert.Equal((true, false, today.Day <= 15), (DocDateVATCanUpdate.Execute(order.IDDoc, today), DocDateVATCanUpdate.Execute(order.IDDoc, today.AddMonths(-3)),
                DocDateVATCanUpdate.Execute(order.IDDoc, previousMonth.AddDays(20))));
        }

        [Fact]
        public async System.Threading.Tasks.Task BrowserFindsOpenDocuments()
        {
            // The first document is saved, fetched and closed, so the open-state filter must leave
            // it out.
            OrderOut closed = OrderOut.Get(((OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save()).IDDoc);
            await closed.Close();
            // The open document totals 2 x 3025 + 112 = 6162 incl. VAT and 5000 + 100 = 5100 excl.
            // VAT.
            OrderOut open = NewDocument(10013, (9002, 2, 3025m), (9003, 1, 112m));
            open.DocNote = "Ring first";
            open = (OrderOut)open.Save();
            DocExtBrowser browser = DocExtBrowser.Get("ORDEROUT");
            // With no filter set, the browser cannot search yet.
            Assert.False(browser.CanSearch());

            browser.Filter.StateOpened = true;
            await browser.SearchAsync();

            // Open documents are listed with IDState 0 and their type name.
            Assert.Contains(browser.Collection, d => d.IDDoc == open.IDDoc && d.IDState == 0 && d.TypeName == "ORDEROUT");
            Assert.DoesNotContain(browser.Collection, d => d.IDDoc == closed.IDDoc);

            // Both documents get a date of type 10020 in the same month; only the open one falls
            // inside the range set below.
            DocDateUpdate.Execute(open.IDDoc, 10020, new DateTime(2031, 3, 5));
            DocDateUpdate.Execute(closed.IDDoc, 10020, new DateTime(2031, 3, 9));
            // The state filter is turned off, so the closed document is left out only because its
            // date comes after DocDateTo.
            browser.Filter.StateOpened = false;
            browser.Filter.DocDateFrom = new DateTime(2031, 3, 1);
            browser.Filter.DocDateTo = new DateTime(2031, 3, 7);
            await browser.SearchAsync();

            Assert.Equal(new[] { open.IDDoc }, browser.Collection.Select(d => d.IDDoc));
            DocExtData row = browser.Collection.Single();
            // The row shows the anonymous customer as contact 4, with two items whose amounts add
            // up to 2 + 1 = 3.
            Assert.Equal((6162m, 5100m, 4, "Anonymous customer", "Ring first", 2m, 3m, new DateTime(2031, 3, 5), "CZK"),
                (row.DocPriceTotalInclVAT, row.DocPriceTotalExclVAT, row.IDContact, row.ContactName, row.DocNote, row.FlowItemCount, row.FlowAmountSum, row.DocDate, row.CurrencyCode));
        }

        [Fact]
        public void SavedInvoiceIsTheCustomersDebtAndOverdueAfterItsPayDate()
        {
            // The statistics before the invoice serve as a baseline, because other tests add debt
            // for the same customer.
            DocBizCondCustomerStats before = ForCustomer(10010).DocBizCond;
            // The invoice is 3 x 2420 = 7260.
            OrderOut invoice = (OrderOut)ForCustomer(10010, (9001, 3, 2420m)).Save();

            DocBizCondCustomerStats saved = ForCustomer(10010).DocBizCond;
            // Setting date type 10030 to yesterday makes the invoice overdue.
            DocDateUpdate.Execute(invoice.IDDoc, 10030, DateTime.Today.AddDays(-1));
            DocBizCondCustomerStats overdue = ForCustomer(10010).DocBizCond;

            // The saved invoice adds 7260 to the debt but not yet to the overdue amount, and the
            // credit left is 10000 minus the whole debt.
            Assert.Equal((before.PriceDebt + 7260m, before.PriceDebtOverdue, 10000m - before.PriceDebt - 7260m), (saved.PriceDebt, saved.PriceDebtOverdue, saved.CreditInDocCurr));
            Assert.Equal((before.PriceDebt + 7260m, before.PriceDebtOverdue + 7260m), (overdue.PriceDebt, overdue.PriceDebtOverdue));
            // What is left of the credit (at most 2 740) does not cover a second invoice of 4 840.
            Assert.Equal(0, ForCustomer(10010, (9001, 2, 2420m)).DocBizCond.CreditState);
            // An invoice worked from its prices excl. VAT is owed with its VAT too.
            Host.Database.Execute("pDocTax_U", new AvalancheX.Data.DataMap { { "IDDoc", invoice.IDDoc }, { "IDVATCalcType", 10 } });
            OrderOut exclVAT = OrderOut.Get(invoice.IDDoc);
            // Two pieces at 2420 / 1.21 = 2000 excl. VAT give 4000, or 4840 with VAT, and that is
            // the debt.
            exclVAT.FlowCollection.Single().Amount = 2;
            Assert.Equal((10, 4000m, 4840m, 4840m), (exclVAT.IDVATCalcType, exclVAT.PriceTotalExclVAT, exclVAT.PriceTotalInclVAT, exclVAT.FlowForDebtPriceTotal));
        }

        // D-7: an invoice in EUR is taxed at the owner's tax rate into CZK, and its debt counts in a CZK document's statistics.
        [Fact]
        public void InvoiceInEuroIsTheCustomersDebtInTheDocumentsCurrency()
        {
            DocBizCondCustomerStats before = ForCustomer(10010).DocBizCond;
            OrderOut invoice = ForCustomer(10010);
            // The currency is set before the lines are added, so the lines are priced in EUR.
            invoice.DocBizCond.IDCurrency = 2;
            invoice = (OrderOut)WithLines(invoice, new[] { (9001, 1m, 20m) }).Save();

            DocBizCondCustomerStats after = ForCustomer(10010).DocBizCond;
            // 4 EUR for 100 CZK: 20 EUR are 500 CZK.
            Assert.Equal((1, 4m, 100m, 20m), (invoice.IDCurrencyTax, invoice.CurrencyRateTaxRate, invoice.CurrencyRateTaxQuantity, invoice.PriceTotalInclVAT));
            // The customer's debt in the CZK statistics grows by the converted 500.
            Assert.Equal((before.PriceDebt + 500m, 10000m - before.PriceDebt - 500m), (after.PriceDebt, after.CreditInDocCurr));
            // A document in EUR gives the debt in EUR, and what is left of the credit (10 000 CZK are 400 EUR).
            OrderOut inEuro = ForCustomer(10010);
            inEuro.DocBizCond.IDCurrency = 2;
            // At 4 EUR per 100 CZK, CZK are divided by 25 to get EUR, so the 10000 CZK credit is
            // 400 EUR.
            Assert.Equal((after.PriceDebt / 25m, 400m - after.PriceDebt / 25m), (inEuro.DocBizCond.PriceDebt, inEuro.DocBizCond.CreditInDocCurr));
            // Currency 3 has no tax rate, so setting it throws at once rather than at save time.
            Exception refused = Assert.ThrowsAny<Exception>(() => ForCustomer(10010).DocBizCond.IDCurrency = 3);
            Assert.Equal("No tax exchange rate was found for the document currency and VAT date.", refused.Message);
        }

        [Fact]
        public void InvoiceWithoutPayTypeIsNotSaved()
        {
            OrderOut invoice = ForCustomer(10010, (9001, 1, 2420m));

            // int.MinValue clears the pay type, and the save is refused with the required-field
            // message.
            invoice.DocBizCond.IDPayType = int.MinValue;

            Exception refused = Assert.ThrowsAny<Exception>(() => invoice.Save());
            Assert.Equal("OrderOut is not valid and was not saved: Payment form is required.", refused.Message);
        }
    }
}
