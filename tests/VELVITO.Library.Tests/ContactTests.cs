/*
 * Integration tests for the contact library, each run against the example host that the
 * constructor starts. Most tests build companies, persons or groups through New, set fields, Save,
 * then Get them back and compare what persistence returned. Several expected values are derived by
 * the saving code rather than set by the test: built names, filled cities, normalised URLs and
 * phone prefixes. Register lookups are fed canned answers through the register clients' Register
 * calls before they run. History and object rows are inserted straight into the host database. The
 * database is shared, so tests filter results to the IDs they created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX;
using AvalancheX.Library.Common;
using AvalancheX.Transport.Client;
using Avalanche.B2B.ARES;
using VECTON.Library.B2B.VATNum;
using VELVITO.Example;
using VELVITO.Library.Core;
using Xunit;

namespace VELVITO.Library.Tests
{
    /// <summary>
    /// xUnit creates a new instance of this class for every test, so the constructor's Host.Start
    /// runs before each one.
    /// </summary>
    public class ContactTests
    {
        public ContactTests() => Host.Start();

        // CO-1: a company with its net addresses, phones, identifiers and texts.
        [Fact]
        public void CompanyWithItsChildrenIsSavedAndFetchedBack()
        {
            // A company is built in memory and gets its IDContact only when it is saved at the end
            // of this block.
            ContactCompanyEdit company = ContactCompanyEdit.New();
            company.Name = "Pneu Servis s.r.o.";
            company.City = "Olomouc";
            company.ContactAddressNetCollection.Email = "info@pneuservis.cz";
            company.ContactAddressNetCollection.Url = "www.pneuservis.cz";
            company.ContactPhoneCollection.Mobil = "777123456";
            company.ContactPhoneCollection.Line = "585000111";
            company.ContactIdentCollection["GLN"] = "8590000000017";
            // Single throws unless the new company already holds exactly one text of type 1200, so
            // that text row must exist before anything is filled in.
            company.ContactTextCollection.Single(t => t.IDTextType == 1200).Text = "Pays on time";
            // The result of Save is reassigned and cast because IDContact is read from the
            // returned instance.
            company = (ContactCompanyEdit)company.Save();

            ContactCompanyEdit fetched = ContactCompanyEdit.Get(company.IDContact);
            Assert.True(fetched.IDContact > 0);
            Assert.Equal(("Pneu Servis s.r.o.", "Olomouc"), (fetched.Name, fetched.City));
            Assert.Equal("info@pneuservis.cz", fetched.ContactAddressNetCollection.Email);
            Assert.Equal("http://www.pneuservis.cz", fetched.ContactAddressNetCollection.Url);
            // Phones are sorted before comparing, so the test does not depend on the order the
            // collection returns them in.
            Assert.Equal(new[] { "585000111", "777123456" }, fetched.ContactPhoneCollection.Select(p => p.Value).OrderBy(v => v));
            Assert.Equal("8590000000017", fetched.ContactIdentCollection["GLN"]);
            // Single() without a filter expects the fetched company to hold only the text that was
            // filled in.
            Assert.Equal("Pays on time", fetched.ContactTextCollection.Single().Text);
            DataPortalResult<ContactCompanyEdit> loaded = null;
            // This Get overload reports through a callback. The next line reads loaded
            // immediately, so the callback must have run before Get returns.
            ContactCompanyEdit.Get((sender, e) => loaded = e, company.IDContact);
            // The tuple checks the loaded name and a null Error in one comparison. The ?. keeps a
            // failed load from throwing here.
            Assert.Equal(("Pneu Servis s.r.o.", null), (loaded.Object?.Name, loaded.Error));
        }

        // CO-1: a person's name and gender are built from the name parts; Delete removes the person.
        [Fact]
        public void PersonIsSavedWithBuiltNameAndThenDeleted()
        {
            // The argument is a country ID. The phone-prefix test below pairs 53 with the +420
            // prefix.
            ContactPersonEdit person = ContactPersonEdit.New(53);
            person.FirstName = "Jana";
            person.LastName = "Nováková";
            person.ContactAddressPost.City = "Praha";
            person.ContactAddressPost.ZIP = "11000";
            person = (ContactPersonEdit)person.Save();

            ContactPersonEdit fetched = ContactPersonEdit.Get(person.IDContact);
            // Name is expected to be built as last name, a space, then first name. Gender type 2
            // is expected even though it was never set.
            Assert.Equal(("Nováková Jana", 2, "Praha"), (fetched.Name, fetched.IDGenderType, fetched.ContactAddressPost.City));
            // A fresh post address for country 185 passes validation with no fields filled, unlike
            // the five-digit postcode rule that person saves enforce below.
            Assert.True(ContactAddressPost.New(185).IsValid);

            // Delete only marks the object. The following Save carries out the removal.
            fetched.Delete();
            fetched.Save();
            // After the delete, the read-only ContactPerson.Get throws instead of returning an
            // empty object.
            Assert.Throws<AvalancheException>(() => ContactPerson.Get(person.IDContact));
            // As an identity, the deleted person's ID is not given again.
            ContactPersonEdit next = ContactPersonEdit.New(53);
            next.FirstName = "Petr";
            next.LastName = "Novák";
            next.ContactAddressPost.ZIP = "11000";
            // The ID is expected to be strictly larger than the deleted one, which shows the ID
            // was not reused.
            Assert.True(((ContactPersonEdit)next.Save()).IDContact > person.IDContact);
        }

        // CO-1: a group starts with its default name and is renamed through pContactGroup_U.
        [Fact]
        public void GroupIsCreatedAndRenamed()
        {
            ContactGroup group = ContactGroup.New();
            // A new group already has a non-empty default name, so it can be saved without setting
            // one.
            Assert.False(string.IsNullOrEmpty(group.Name));
            // The first Save inserts the group. The second, after the rename, updates the same
            // IDContact.
            group = (ContactGroup)group.Save();
            group.Name = "VIP customers";
            group = (ContactGroup)group.Save();

            Assert.Equal("VIP customers", ContactGroup.Get(group.IDContact).Name);
        }

        /// <summary>
        /// A company saved with no name must fail with a message that contains the leading colon,
        /// so some text comes before the field rule.
        /// </summary>
        [Fact]
        public void CompanyWithoutNameIsRefused()
        {
            ContactCompany company = ContactCompany.New();
            var error = Assert.Throws<AvalancheException>(() => company.Save());
            Assert.Contains(": Name is required.", error.Message);
        }

        /// <summary>
        /// An empty postcode and a four-digit one both fail. Other tests save with the five-digit
        /// "11000", which passes.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("1100")]
        public void PersonAddressWithoutFiveDigitPostcodeIsRefused(string zip)
        {
            // A last name is set so that the postcode is the only rule that can fail.
            ContactPersonEdit person = ContactPersonEdit.New(53);
            person.LastName = "Novák";
            person.ContactAddressPost.ZIP = zip;
            var error = Assert.Throws<AvalancheException>(() => person.Save());
            Assert.Contains("Postcode", error.Message);
        }

        /// <summary>
        /// Year, month and day are separate integers, so an impossible day such as day 30 of month
        /// 2 can be stored and reach validation without a DateTime being built first.
        /// </summary>
        [Theory]
        [InlineData(2040, 1, 1, "cannot be in the future")]
        [InlineData(1990, 2, 30, "is not a valid date")]
        public void PersonWithImpossibleBirthDateIsRefused(int year, int month, int day, string reason)
        {
            // The last name and a valid postcode are set so that only the birth date can be
            // refused.
            ContactPersonEdit person = ContactPersonEdit.New(53);
            person.LastName = "Novák";
            person.ContactAddressPost.ZIP = "11000";
            person.BornYear = year;
            person.BornMonth = month;
            person.BornDay = day;
            var error = Assert.Throws<AvalancheException>(() => person.Save());
            Assert.Contains(reason, error.Message);
        }

        /// <summary>
        /// Traced cases: a bare number for country 53 gains +420; a leading 00 is replaced by +,
        /// even for a short number; a number already starting with 420 only gains the + and no
        /// second 420; country 54 prepends +49; whitespace alone gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("777123456", 53, "+420777123456")]
        [InlineData("00421905111222", 185, "+421905111222")]
        [InlineData("004219051", 185, "+4219051")]
        [InlineData("420777123456", 53, "+420777123456")]
        [InlineData("15112345678", 54, "+4915112345678")]
        [InlineData(" ", 53, "")]
        public void PhoneNumberGetsCountryPrefix(string number, int idCountry, string expected)
        {
            // AddPhoneNumberPrefix is called statically, with no contact or database involved.
            Assert.Equal(expected, ContactPhone.AddPhoneNumberPrefix(number, idCountry));
        }

        // CO-2: the ARES register fills and overwrites a Czech company; its VAT number is verified.
        [Fact]
        public void CompanyIsFilledFromAresAndOverwritten()
        {
            // The canned register answer is matched by company number. The next test's
            // unregistered number finds nothing.
            ARESClient.Register(new CompanyInfo { Name = "Auto Brno a.s.", NumID = "27082440", NumTax = "CZ27082440", Street = "Vídeňská",
                HouseNum = "12", City = "Brno", ZIP = "63900", LegalFormCode = "121" });
            // The canned VAT answer "ANO" for this CZ number is the one that later yields both
            // IsVerified and IsUnreliable.
            VATNumClient.Register("CZ27082440", "CZ", new VATNumResult { Result = "ANO" });
            ContactCompanyEdit company = ContactCompanyEdit.New();
            company.Name = "Auto Brno";
            company.NumID = "27082440";

            // FindARES returns true when the register knows the NumID.
            Assert.True(company.FindARES());
            // The name entered by hand differs from the register's, and the name-overwrite flag is
            // expected to be set.
            Assert.True(company.ContactCompanyARES.NameOverwrite);
            // This copies the found data onto the company. The assertions below read the result.
            company.OverwriteByARES(false);

            // The register's legal-form code arrives as the string "121" and is expected as the
            // integer IDLegalForm 121.
            Assert.Equal(("Auto Brno a.s.", "Vídeňská", "12", "Brno", "63900", 121, "CZ27082440"),
                (company.Name, company.Street, company.HouseNum, company.City, company.Zip, company.IDLegalForm, company.NumTax));
            // NumVATSK receives the register's tax number, and the VAT check runs against the
            // canned answer registered above.
            Assert.Equal(("CZ27082440", true, true), (company.NumVATSK, company.VATNumData.IsVerified, company.VATNumData.IsUnreliable));
            // Once the data has been copied in, nothing is left to overwrite, so the check turns
            // false.
            Assert.False(company.CanOverwriteByARES());
            ContactVATNumCountry added = ContactVATNumCountryCollection.Get(5001).AddNew();
            // AddNew takes the contact ID from its collection and leaves IDCountry at
            // int.MinValue, the value these libraries use for "not set".
            Assert.Equal((5001, int.MinValue), (added.IDContact, added.IDCountry));
        }

        [Fact]
        public void CompanyNumberUnknownToAresFindsNothing()
        {
            ContactCompanyEdit company = ContactCompanyEdit.New();
            // This number was never registered with the register client, so the lookup is expected
            // to fail.
            company.NumID = "99999999";
            Assert.False(company.FindARES());
            // With nothing found, overwriting is not offered.
            Assert.False(company.CanOverwriteByARES());
        }

        // CO-2: without a company register (Slovakia, Finstat off) the VAT register names the company and its address.
        [Fact]
        public void SlovakCompanyIsFilledFromVatRegister()
        {
            // The answer is registered under the number without its SK prefix, together with the
            // country "SK". The lookup below passes the prefixed form, so the prefix is split off
            // into the country.
            VATNumClient.Register("2020123456", "SK", new VATNumResult { Result = "NE", Name = "Pneu SK s.r.o.", Address = "Hlavná 5\n81101 Bratislava\nSK" });
            // Country 185 is the one that pairs with SK here, and also in the invoice-address test
            // of the customer tests.
            ContactCompanyARES found = ContactCompanyARES.Get(185, "12345678", "SK2020123456");

            Assert.True(found.SuccesfullyLoaded);
            // The first address line splits at the space into street and house number. The second
            // line splits into postcode and city. The country line is not used.
            Assert.Equal(("Pneu SK s.r.o.", "Hlavná", "5", "81101", "Bratislava", "SK2020123456"),
                (found.Name, found.Street, found.HouseNum, found.Zip, found.City, found.NumVATSK));
        }

        /// <summary>
        /// Traced cases: "NE" is verified and reliable; "ANO" is verified and unreliable; an
        /// unregistered number is neither.
        /// </summary>
        [Theory]
        [InlineData("CZ11111111", "NE", true, false)]
        [InlineData("CZ22222222", "ANO", true, true)]
        [InlineData("CZ33333333", null, false, false)]
        public void CzechVatAnswerIsRead(string numVAT, string answer, bool verified, bool unreliable)
        {
            // A null answer registers nothing, so the number is unknown to the VAT client.
            if (answer != null) VATNumClient.Register(numVAT, "CZ", new VATNumResult { Result = answer });
            VATNumVerify result = VATNumVerify.Execute(53, numVAT);
            Assert.Equal((verified, unreliable), (result.IsVerified, result.IsUnreliable));
        }

        // CO-3: summaries of saved companies with their e-mail and phone, the company found by its number, the city from the
        // region tree.
        [Fact]
        public void SummariesOfSavedCompaniesAreRead()
        {
            ContactCompanyEdit first = ContactCompanyEdit.New();
            first.Name = "Alfa s.r.o.";
            first.NumID = "31000001";
            // Only the postcode is set. The city is expected to be filled in from it when the
            // company is saved.
            first.Zip = "60200";
            first.ContactAddressNetCollection.Email = "info@alfa.cz";
            first.ContactPhoneCollection.Mobil = "777000111";
            first.ContactPhoneCollection.Line = "541000111";
            first = (ContactCompanyEdit)first.Save();
            ContactCompanyEdit second = ContactCompanyEdit.New();
            second.Name = "Beta a.s.";
            second.ContactAddressNetCollection.Email = "beta@beta.cz";
            second = (ContactCompanyEdit)second.Save();

            // The city is read from the instance returned by Save, which shows it was filled
            // during the save.
            Assert.Equal("Brno", first.City);
            ContactInfo info = ContactInfo.Get(first.IDContact);
            // The company has a mobile and a landline, and the summary's Phone is expected to be
            // the landline.
            Assert.Equal(("Alfa s.r.o.", "Brno", "info@alfa.cz", "541000111"), (info.Name, info.City, info.Email, info.Phone));
            // A company with no phone is expected to report an empty string, not null. Sorting by
            // name fixes the order.
            Assert.Equal(new[] { ("Alfa s.r.o.", "info@alfa.cz", "541000111"), ("Beta a.s.", "beta@beta.cz", "") },
                ContactInfoCollection.Get(new[] { first.IDContact, second.IDContact }).Select(i => (i.Name, i.Email, i.Phone)).OrderBy(i => i.Name));
            Assert.Equal(("31000001", "info@alfa.cz"), (ContactCompanyInfo.Get(first.IDContact).NumID, ContactCompanyInfo.Get(first.IDContact).Email));
            // The lookup by company number returns the ID, and returns int.MinValue when no
            // company has that number.
            Assert.Equal(first.IDContact, ContactCompanyIDSelect.Execute(53, "31000001"));
            Assert.Equal(int.MinValue, ContactCompanyIDSelect.Execute(53, "39999999"));
            // The region is found through the city that was filled from the postcode. Its text is
            // the path from the upper region, joined by a slash.
            Assert.Equal((6402, "Jihomoravský kraj/Brno"), (ContactRegion.Get(first.IDContact).IDRegion, ContactRegion.Get(first.IDContact).Region));
        }

        // CO-3: a contact's type code is read from its object type.
        [Fact]
        public void ContactTypeIsReadFromItsObjectType()
        {
            ContactCompany company = ContactCompany.New();
            company.Name = "Typ s.r.o.";
            company = (ContactCompany)company.Save();
            ContactPersonEdit person = ContactPersonEdit.New(53);
            person.LastName = "Typová";
            person.ContactAddressPost.ZIP = "11000";
            person = (ContactPersonEdit)person.Save();

            // An ID with no contact gives an empty string rather than an exception.
            Assert.Equal(("COMPANY", "PERSON", ""), (ContactTypeCommand.Execute(company.IDContact), ContactTypeCommand.Execute(person.IDContact), ContactTypeCommand.Execute(987653)));
        }

        [Fact]
        public void IdentifierLeadsToContactAndBack()
        {
            ContactCompanyEdit company = ContactCompanyEdit.New();
            company.Name = "Gama s.r.o.";
            // The identifier is stored under its type code.
            company.ContactIdentCollection["EAN"] = "8591234500017";
            company = (ContactCompanyEdit)company.Save();

            // The two overloads run in opposite directions: identifier value to contact ID, and
            // contact ID to identifier value. Both use identifier type 1.
            Assert.Equal(company.IDContact, ContactIdentSelect.Execute("8591234500017", 1));
            Assert.Equal("8591234500017", ContactIdentSelect.Execute(company.IDContact, 1));
        }

        [Fact]
        public void IdentifierLookupWithoutTypeIsRefused()
        {
            // int.MinValue as the type, or an empty ID list, raises ArgumentException before any
            // lookup.
            Assert.Throws<ArgumentException>(() => ContactIdentSelect.Execute(new List<int> { 1 }, int.MinValue));
            Assert.Throws<ArgumentException>(() => ContactIdentSelect.Execute(new List<int>(), 1));
        }

        [Fact]
        public void UsersOfRoleAreListed()
        {
            // The seeded role is expected to hold exactly these two user codes. Sorting makes the
            // comparison independent of order.
            Assert.Equal(new[] { "DVORAK", "NOVAK" }, ContactUserCollection.Get("SALES").Select(u => u.Code).OrderBy(c => c));
        }

        // CO-4: files, links and values kept against an object.
        [Fact]
        public void FilesUrlsAndValuesAreKeptAgainstAnObject()
        {
            // The owner company's contact serves as the object, so the test needs an object that
            // already exists.
            int idObject = ContactCompany.Get(Host.IDOwner).IDContact;
            ObjectFileCollection files = ObjectFileCollection.New(idObject);
            ObjectFile file = files.Add(new byte[] { 1, 2, 3 });
            file.IDObjectFileType = 1010;
            // The generated name follows the pattern checked below: the object ID, [1], then the
            // extension.
            file.Name = files.GetNewUniqueFileName(".pdf");
            // Update saves the file rows. PassToFileRepository then hands the files on, which is
            // why the test later finds a request for this file ID.
            files.Update();
            files.PassToFileRepository();

            ObjectURLCollection urls = ObjectURLCollection.New(idObject);
            ObjectURL url = urls.AddNew();
            url.IDObjectURLType = 1;
            url.URL = "www.velvito.cz/catalogue";
            urls.Update();

            ObjectValueCollection values = ObjectValueCollection.New(idObject);
            values.AddNew(1, 12.5m);
            values.AddNew(2, 3m);
            values.Update();

            // The file is picked out by its ID because the owner company may already hold other
            // files.
            Assert.Equal($"{idObject}[1].pdf", ObjectFileCollection.Get(idObject).Single(f => f.IDFile == file.IDFile).Name);
            Assert.Contains(FileRepository.FileRequests, r => r.IDFile == file.IDFile);
            Assert.Contains("http://www.velvito.cz/catalogue", ObjectURLCollection.Get(idObject).Select(u => u.URL));
            // The values are sorted so that 3 comes before 12.5 whatever order they are stored in.
            Assert.Equal(new[] { 3m, 12.5m }, ObjectValueCollection.Get(idObject).Select(v => v.Value).OrderBy(v => v));
        }

        [Fact]
        public void InvalidUrlIsRefused()
        {
            ObjectURL url = ObjectURLCollection.New(1).AddNew();
            url.IDObjectURLType = 1;
            url.URL = "http://bad host";
            // A space in the host name is enough to make the URL invalid.
            Assert.False(url.IsValid);
        }

        // CO-5: the history kept by the database (put in here as it would be) is read back, all or of a period; tool
        // changes are logged per tool.
        [Fact]
        public void ObjectHistoryIsRead()
        {
            // A fixed object ID that no other test inserts, with history rows written directly as
            // the database would keep them.
            const int idObject = 700001;
            DateTime may = new DateTime(2026, 5, 1), june = new DateTime(2026, 6, 1);
            Host.Database.Insert("ObjectHistory", new Dictionary<string, object> { ["IDObjectHistory"] = 7001, ["IDObject"] = idObject, ["Version"] = 1, ["IDUserChange"] = 1, ["ChangeTime"] = may });
            Host.Database.Insert("ObjectHistory", new Dictionary<string, object> { ["IDObjectHistory"] = 7002, ["IDObject"] = idObject, ["Version"] = 2, ["IDUserChange"] = 1, ["ChangeTime"] = june });
            Host.Database.Insert("ObjectPropertyHistory", new Dictionary<string, object> { ["IDObjectHistory"] = 7002, ["IDObject"] = idObject, ["Version"] = 2, ["ObjectPropertyName"] = "Name", ["OldValue"] = "Alfa", ["Value"] = "Beta", ["ChangeTime"] = june });
            Host.Database.Insert("ObjectStateHistory", new Dictionary<string, object> { ["IDObject"] = idObject, ["IDState"] = 2, ["IDUser"] = 1 });

            // DateTime.MinValue for both bounds means no period filter, and int.MinValue means no
            // user filter, so both versions return.
            Assert.Equal(new[] { 1, 2 }, ObjectHistoryCollection.Get(new[] { idObject }, int.MinValue, DateTime.MinValue, DateTime.MinValue).Select(h => h.Version).OrderBy(v => v));
            // The third argument is the lower bound. Starting at the june change leaves only
            // version 2.
            Assert.Equal(2, ObjectHistoryCollection.Get(new[] { idObject }, int.MinValue, june, DateTime.MinValue).Single().Version);
            // The fourth argument is the upper bound. Ending one day after the may change leaves
            // only version 1.
            Assert.Equal(1, ObjectHistoryCollection.Get(new[] { idObject }, int.MinValue, DateTime.MinValue, may.AddDays(1)).Single().Version);
            Assert.Equal(("Alfa", "Beta"), ObjectPropertyHistoryCollection.Get(idObject, int.MinValue, DateTime.MinValue, DateTime.MinValue).Select(p => (p.OldValue, p.Value)).Single());
            // The property change is dated june, so a window inside may is empty.
            Assert.Empty(ObjectPropertyHistoryCollection.Get(idObject, int.MinValue, may, may.AddDays(1)));
            Assert.Equal(2, ObjectStateHistoryCollection.Get(idObject).Single().IDState);

            ToolChangeLog.Execute("PRICELIST", idObject.ToString());
            ToolChangeLog.Execute("STOCK", idObject.ToString());
            // IDObject is stored as a string in this log, so rows are matched with Equals against
            // the string form.
            Assert.Equal(new[] { "PRICELIST", "STOCK" }, Host.Database.Rows("ToolChangeLog").Where(r => Equals(r["IDObject"], idObject.ToString())).Select(r => (string)r["ToolCode"]).OrderBy(c => c));
        }

        // CO-6: an object's state and flag change its version; its type and owner are read; a document's flag reset steps its version.
        [Fact]
        public void ObjectStateChangesVersionAndOwnerIsRead()
        {
            const int idObject = 800001;
            // The object starts at version 3. Each update below must pass the current version and
            // receives the next one.
            Host.Database.Insert("Object", new Dictionary<string, object> { ["IDObject"] = idObject, ["IDObjectType"] = 1001, ["IDObjectTable"] = 1000,
                ["IDOwnerCompany"] = 1, ["IDOwnerBranch"] = 2, ["IDState"] = 1, ["Version"] = 3 });

            // The state changes from 1 to 2 with version 3 passed in, and the returned version is
            // 4.
            Assert.Equal(4, ObjectStateUpdate.Execute(idObject, 2, 3));
            // The flag update passes the new version 4 and gets 5 back.
            Assert.Equal(5, ObjectFlagUpdate.ExecuteAsync(idObject, 8, 4).Result);
            Assert.Equal(1001, ObjectTypeCommand.ExecuteAsync(idObject).Result);
            Assert.Equal((1001, 1000, 1, 2), ObjectOwnerCommand.Execute(idObject));

            VELVITO.Library.Sale.OrderOut order = VELVITO.Library.Sale.OrderOut.New(10013, Host.IDBranch, Host.IDOwner, 10);
            // The flag starts as 8 | 2, which is 10.
            order.Flag = 8 | 2;
            order = (VELVITO.Library.Sale.OrderOut)order.Save();
            order.DocNote = "saved twice";
            order = (VELVITO.Library.Sale.OrderOut)order.Save();
            // Two saves left the order at version 2. Updating flag 8 with that version returns 3.
            Assert.Equal(3, ObjectFlagUpdate.ExecuteAsync(order.IDDoc, 8, order.Version).Result);
            order = VELVITO.Library.Sale.OrderOut.Get(order.IDDoc);
            order.DocNote = "reset";
            // After the update the flag reads 2, so bit 8 was cleared from 10. The version read
            // back is 3, and one more Save makes it 4.
            Assert.Equal((2, 3, 4), (order.Flag, order.Version, ((VELVITO.Library.Sale.OrderOut)order.Save()).Version));
        }

        // CO-7: queued prints of the branch; a printed one leaves the queue.
        [Fact]
        public void PrintJobsAreQueuedAndLeaveWhenPrinted()
        {
            // Each insert returns the new queue entry's ID. The asserts filter by these IDs
            // because the branch queue is shared.
            int first = ObjectPrintQueueInsert.Execute(900001, "INVOICE");
            int second = ObjectPrintQueueInsert.Execute(900002, "DELIVERY");
            ObjectPrintQueueCollection queue = ObjectPrintQueueCollection.Get(Host.IDBranch);
            Assert.Equal(new[] { "DELIVERY", "INVOICE" }, queue.Where(q => q.IDObjectPrintQueue == first || q.IDObjectPrintQueue == second).Select(q => q.PrintTemplateCode).OrderBy(c => c));

            // Setting the state to 1 marks the job printed, and the next read of the branch queue
            // leaves it out.
            queue.Single(q => q.IDObjectPrintQueue == first).UpdateState(1, "printed");

            Assert.Equal(new[] { second }, ObjectPrintQueueCollection.Get(Host.IDBranch).Select(q => q.IDObjectPrintQueue).Where(id => id == first || id == second));
        }

        [Theory]
        [InlineData(null, 1, "DELIVERY")]
        [InlineData(null, 2, "INVOICE")]
        [InlineData("INVOICE", 1, "INVOICE")]
        public void PrintTemplateIsChosenByOwnerDefault(string templateCode, int idOwner, string expected)
        {
            // With no template code, owner 1 defaults to DELIVERY and owner 2 to INVOICE. A given
            // code overrides the owner's default.
            Assert.Equal(expected, ObjectTypePrintDial.Get("ObjectTypePrintX").GetEntry(2010, templateCode, idOwner).Code);
        }
    }
}
