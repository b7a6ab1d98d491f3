/*
 * Exercises B2B tasks and partner-ID mappings through the library's public API. Tasks are built in
 * memory or from XML, saved, fetched back and processed, and their state is compared by code
 * through the B2BTaskStateX code list. Partner IDs are written through the insert/update commands
 * and read back through ObjectB2BPartnerIDCollection, either by object ID or by partner value.
 * Each test saves its own rows with distinct order numbers and object IDs, because the tests share
 * one database and run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using VELVITO.Example;
using VELVITO.Library.B2B;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class B2BTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so Host.Start() runs before each test
        /// method.
        /// </summary>
        public B2BTests() => Host.Start();

        /// <summary>
        /// Turns a state ID into its code through the B2BTaskStateX code list, so the asserts
        /// compare codes such as "CREATED" or "DONE" rather than IDs.
        /// </summary>
        private static string State(int idB2BTaskState) => AvalancheX.Components.ToolSupport.GetDial("B2BTaskStateX").GetEntry("ID", idB2BTaskState).Code;

        /// <summary>
        /// Saves a task of the given method, adding an ORDERNO value only when orderNo is not null.
        /// The null case of ProcessRunsTheTaskMethod uses this to get a task that the Import method
        /// cannot handle. The saved copy is returned, and its IDB2BTask is the stored ID.
        /// </summary>
        private static B2BTask SavedTask(int idB2BMethod, string orderNo)
        {
            B2BTask task = B2BTask.New(idB2BMethod, 1);
            if (orderNo != null) task.B2BTaskValueCollection.AddOrUpdate("ORDERNO", orderNo);
            return task.Save();
        }

        // B2B-1: a task with values, logs and a link is saved and read back equal.
        [Fact]
        public void TaskWithValuesLogsAndLinksIsSavedAndFetchedBack()
        {
            B2BTask other = SavedTask(1, "ORD-10");
            B2BTask superior = SavedTask(1, "ORD-12");
            B2BTask task = B2BTask.New(1, 1);
            task.Caption = "Order import";
            task.Priority = 3;
            task.B2BTaskValueCollection.AddOrUpdate("ORDERNO", "ORD-11");
            task.B2BTaskValueCollection.AddNew("NOTE", "first");
            task.B2BTaskLogCollection.AddNew().Description = "queued";
            // A link added with false is stored on this task as the pair (task, other), which the
            // first link assert reads back.
            task.B2BTaskLinkCollection.AddNew(other.IDB2BTask, 1, false);
            // A link added with true is read back from the superior task as (superior, task) and
            // is not among this task's own links, as the two asserts below show.
            task.B2BTaskLinkCollection.AddNew(superior.IDB2BTask, 1, true);
            task = task.Save();

            // Fetching through B2BTaskFetcher means the asserts read what storage holds, not the
            // object in memory.
            var fetched = (B2BTask)new B2BTaskFetcher().Fetch(task.IDB2BTask);
            Assert.True(fetched.IDB2BTask > 0);
            Assert.Equal(("Order import", 3, "CREATED"), (fetched.Caption, fetched.Priority, State(fetched.IDB2BTaskState)));
            // The values are sorted before they are compared, so the assert does not depend on the
            // order the collection returns.
            Assert.Equal(new[] { "NOTE=first", "ORDERNO=ORD-11" }, fetched.B2BTaskValueCollection.Select(v => v.B2BValueType + "=" + v.Value).OrderBy(v => v));
            Assert.Equal(new[] { "queued" }, fetched.B2BTaskLogCollection.Select(l => l.Description));
            Assert.Equal(new[] { (task.IDB2BTask, other.IDB2BTask) }, fetched.B2BTaskLinkCollection.Select(l => (l.IDB2BTaskFrom, l.IDB2BTaskTo)));
            var fetchedSuperior = (B2BTask)new B2BTaskFetcher().Fetch(superior.IDB2BTask);
            Assert.Equal(new[] { (superior.IDB2BTask, task.IDB2BTask) }, fetchedSuperior.B2BTaskLinkCollection.Select(l => (l.IDB2BTaskFrom, l.IDB2BTaskTo)));
        }

        // B2B-1: a task built from an XML document, its codes resolved through the code lists.
        [Fact]
        public void TaskFromXmlResolvesItsCodes()
        {
            var document = new XmlDocument();
            document.LoadXml("<Task><Method><Code>VELVITO.Example.B2BMethods.Import</Code></Method><Type><Code>ORDER</Code></Type>"
                + "<TaskValues><TaskValue><Code>ORDERNO</Code><Value>ORD-20</Value></TaskValue><TaskValue><Code>NOTE</Code><Value>rush</Value></TaskValue></TaskValues></Task>");

            // The document names its method and type by code. After the save they are read back as
            // IDs 1 and 1, and the ORDERNO and NOTE value types come back as 1 and 2.
            B2BTask task = B2BTask.New(document).Save();

            B2BTask fetched = B2BTask.Get(task.IDB2BTask);
            Assert.Equal((1, 1, "VELVITO.Example.B2BMethods.Import"), (fetched.IDB2BMethod, fetched.IDB2BType, fetched.B2BMethodName));
            Assert.Equal(new[] { (1, "ORD-20"), (2, "rush") }, fetched.B2BTaskValueCollection.Select(v => (v.IDB2BValueType, v.Value)).OrderBy(v => v.IDB2BValueType));
        }

        // B2B-1: Process() runs the method named by the task's method entry and marks the task DONE, keeps PROCESSING
        // when asked to, or marks it ERROR when the method fails (the Import method needs an ORDERNO value).
        [Theory]
        [InlineData("ORD-30", false, "DONE", "Order ORD-30")]
        [InlineData("ORD-31", true, "PROCESSING", "Order ORD-31")]
        [InlineData(null, false, "ERROR", "")]
        public void ProcessRunsTheTaskMethod(string orderNo, bool keepState, string state, string caption)
        {
            B2BTask task = SavedTask(1, orderNo);
            // The task is put into PROCESSING first, because that is the state the keepState case
            // expects to find unchanged afterwards.
            task.UpdateTaskState("PROCESSING");
            task.KeepProcessTaskState = keepState;

            task.Process();

            B2BTask fetched = B2BTask.Get(task.IDB2BTask);
            // Both the task in memory and a fresh read must show the new state, so Process writes
            // the state through to storage. The caption is set by the Import method: "Order
            // ORD-30" on success, and empty when the method failed on the missing ORDERNO.
            Assert.Equal((state, state, caption), (State(task.IDB2BTaskState), State(fetched.IDB2BTaskState), fetched.Caption));
        }

        [Fact]
        public void ProcessOfAMethodNotFoundMarksErrorAndRethrows()
        {
            // The entry for method 2 names Export, which the message shows cannot be found. With
            // rethrowError: true, Process throws after it has stored the ERROR state, and the last
            // assert reads that state back.
            B2BTask task = SavedTask(2, "ORD-40");
            task.UpdateTaskState("PROCESSING");

            var error = Assert.Throws<Exception>(() => task.Process(rethrowError: true));

            Assert.Equal("Requested method: Export was not found.", error.Message);
            Assert.Equal("ERROR", State(B2BTask.Get(task.IDB2BTask).IDB2BTaskState));
        }

        [Theory]
        [InlineData("", "code")]
        [InlineData("LOST", "Invalid B2BTaskState code: LOST")]
        public void UpdateTaskStateRefusesAnUnknownCode(string code, string message)
        {
            // An empty code fails with the text "code", and an unknown code fails with the
            // "Invalid B2BTaskState code" text. In both cases the stored state stays CREATED.
            B2BTask task = SavedTask(1, "ORD-50");

            Assert.Equal(message, Assert.Throws<ArgumentException>(() => task.UpdateTaskState(code)).Message);
            Assert.Equal("CREATED", State(B2BTask.Get(task.IDB2BTask).IDB2BTaskState));
        }

        // The state is written only through UpdateTaskState; a later save of another copy reads the stored state back.
        [Fact]
        public void SaveReadsTheStoredStateBack()
        {
            B2BTask task = SavedTask(1, "ORD-60");
            // A second copy changes the stored state, while the first copy still holds CREATED in
            // memory.
            B2BTask.Get(task.IDB2BTask).UpdateTaskState("PROCESSING");

            task.Caption = "changed";
            // Saving the stale copy must not put CREATED back; the object that Save returns
            // carries the state storage holds.
            task = task.Save();

            Assert.Equal("PROCESSING", State(task.IDB2BTaskState));
        }

        // Values other than the initial ones are archived into one PREVIOUSVALUES XML value (XML values kept as markup).
        [Fact]
        public void BackupPreviousValuesArchivesAllButTheInitialValues()
        {
            B2BTask task = B2BTask.New(1, 1);
            task.B2BTaskValueCollection.AddOrUpdate("ORDERNO", "ORD-70");
            task.B2BTaskValueCollection.AddOrUpdate("NOTE", "a & b");
            task.B2BTaskValueCollection.AddOrUpdate("XML", "<Order><No>70</No></Order>");

            // ORDERNO is the one value kept, while NOTE and XML move into the archive value before
            // the save.
            task.BackupPreviousValues("ORDERNO");
            task = task.Save();

            B2BTaskValueCollection values = B2BTask.Get(task.IDB2BTask).B2BTaskValueCollection;
            Assert.Equal(new[] { "ORDERNO", "PREVIOUSVALUES" }, values.Select(v => v.B2BValueType).OrderBy(v => v));
            // The NOTE text is escaped as "a &amp; b", and the XML value appears as child
            // elements. Parsing with DisableFormatting compares the markup without any whitespace
            // differences.
            Assert.Equal("<PreviousValues><NOTE>a &amp; b</NOTE><XML><Order><No>70</No></Order></XML></PreviousValues>",
                XElement.Parse(values["PREVIOUSVALUES"].Value).ToString(SaveOptions.DisableFormatting));
        }

        // B2B-2: partner IDs stored by list and one by one, found by object ID and by partner ID.
        [Fact]
        public void PartnerIDsAreStoredAndFound()
        {
            // Each tuple is (object ID, partner type code, partner value), and both the list form
            // and the single form write to the same mapping.
            ObjectB2BPartnerIDInsertUpdate.Execute(new List<Tuple<int, string, string>> { Tuple.Create(9101, "B2C.IDCONTACT", "C-1"), Tuple.Create(9102, "B2C.IDCONTACT", "C-2") });
            ObjectB2BPartnerIDSingleInsertUpdate.Execute(9103, "B2C.IDCONTACT", "C-3");

            // In OBJECTID mode the second item of each tuple is the object ID as text; in
            // PARTNERID mode, used below, it is the partner value.
            var byObject = ObjectB2BPartnerIDCollection.Get(new List<Tuple<string, string>> { Tuple.Create("B2C.IDCONTACT", "9101"), Tuple.Create("B2C.IDCONTACT", "9103") }, ObjectB2BPartnerIDSelectMode.OBJECTID);
            var byPartner = ObjectB2BPartnerIDCollection.GetAsync(new List<Tuple<string, string>> { Tuple.Create("B2C.IDCONTACT", "C-2") }, ObjectB2BPartnerIDSelectMode.PARTNERID).Result;

            Assert.Equal(new[] { (9101, "B2C.IDCONTACT", "C-1"), (9103, "B2C.IDCONTACT", "C-3") }, byObject.Select(p => (p.IDObject, p.B2BPartnerTypeCode, p.Value)).OrderBy(p => p.IDObject));
            Assert.Equal(9102, byPartner.GetByValue("B2C.IDCONTACT", "C-2").IDObject);
        }

        // B2B-2: a changed value and a new collection's item are saved; an empty value deletes the mapping.
        [Fact]
        public void PartnerIDsAreChangedAddedAndDeleted()
        {
            ObjectB2BPartnerIDInsertUpdate.Execute(9201, "B2C.IDORDER", "O-1");
            var ids = ObjectB2BPartnerIDCollection.Get(new List<Tuple<string, string>> { Tuple.Create("B2C.IDORDER", "O-1") }, ObjectB2BPartnerIDSelectMode.PARTNERID);
            // The mapping is found by its old value O-1, changed in place, and then saved by the
            // collection.
            ids.GetByValue("B2C.IDORDER", "O-1").SetValue("O-1B");
            ids.Save();
            var added = ObjectB2BPartnerIDCollection.Empty();
            added.IDObject = 9202;
            // The empty collection gets its object ID set before AddNew. The 2 is the type ID that
            // the refusal message in the next test shows for B2C.IDORDER.
            added.AddNew(2, "O-2");
            added.Save();
            ObjectB2BPartnerIDSingleInsertUpdate.Execute(9203, "B2C.IDORDER", "O-3");
            // A null value removes the mapping of 9203, so the OBJECTID lookup below finds only
            // 9201 and 9202.
            ObjectB2BPartnerIDSingleInsertUpdate.Execute(9203, "B2C.IDORDER", null);

            var found = ObjectB2BPartnerIDCollection.Get(new[] { "9201", "9202", "9203" }.Select(id => Tuple.Create("B2C.IDORDER", id)).ToList(), ObjectB2BPartnerIDSelectMode.OBJECTID);
            Assert.Equal(new[] { (9201, "O-1B"), (9202, "O-2") }, found.Select(p => (p.IDObject, p.Value)).OrderBy(p => p.IDObject));
        }

        // B2B-2: a partner ID held by two objects is refused when uniqueness is validated, else the highest object wins.
        [Fact]
        public void PartnerIDSharedByTwoObjectsIsRefusedWhenValidated()
        {
            ObjectB2BPartnerIDInsertUpdate.Execute(new List<Tuple<int, string, string>> { Tuple.Create(9301, "B2C.IDORDER", "O-9"), Tuple.Create(9302, "B2C.IDORDER", "O-9") });
            var pairs = new List<Tuple<string, string>> { Tuple.Create("B2C.IDORDER", "O-9") };

            // Objects 9301 and 9302 both map to O-9. With the default arguments, GetByValue
            // throws, and the message lists both object IDs and type 2.
            var error = Assert.Throws<Exception>(() => ObjectB2BPartnerIDCollection.Get(pairs, ObjectB2BPartnerIDSelectMode.PARTNERID).GetByValue("B2C.IDORDER", "O-9"));

            Assert.Equal("Objekty ID 9301,9302 nemají unikátní cizí klíč typu 2, zkontrolujte záznamy v ObjectB2BPartnerID.", error.Message);
            // With both flags false, no error is raised and the higher object ID, 9302, is
            // returned.
            Assert.Equal(9302, ObjectB2BPartnerIDCollection.Get(pairs, ObjectB2BPartnerIDSelectMode.PARTNERID, false, false).GetByValue("B2C.IDORDER", "O-9").IDObject);
        }

        [Fact]
        public void PartnerIDLookupRefusesMissingInput()
        {
            var ids = ObjectB2BPartnerIDCollection.Empty();

            // A null pair list fails with ArgumentNullException. An empty type or value fails with
            // ArgumentException even on an empty collection, so the arguments are checked before
            // any lookup.
            Assert.Throws<ArgumentNullException>(() => ObjectB2BPartnerIDCollection.Get((List<Tuple<string, string>>)null, ObjectB2BPartnerIDSelectMode.OBJECTID));
            Assert.Throws<ArgumentException>(() => ids.GetByValue("", "C-1"));
            Assert.Throws<ArgumentException>(() => ids.GetByValue("B2C.IDCONTACT", ""));
        }
    }
}
