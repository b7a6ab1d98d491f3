/*
 * Covers contacts and partners: vehicles are saved and read as cards and infos, plates are
 * validated, and vehicle data is taken from a register whose answer is set up with
 * RVMDCRClient.Register. Then partners are made in roles 3010 and 3020 (customer and supplier, as
 * the role codes read back here show), linked to vehicles, given texts and positions, and found by
 * hints, quick searches and the selector. Bank accounts, precalculated opening times and the
 * planning of work on work sources close the file. NewVehicle and NewCustomer make fresh contacts
 * for each test, and NewCustomer also makes the contact a customer partner of Host.IDOwner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX;
using BRATEREX.Library.B2B.RVMDCR;
using VELVITO.Example;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class PartnerTests
    {
        public PartnerTests() => Host.Start();

        /// <summary>
        /// The plate is set as both name and SPZ; the VIN stays null unless given.
        /// </summary>
        private static ContactVehicle NewVehicle(string spz, string vin = null)
        {
            ContactVehicle vehicle = ContactVehicle.New();
            vehicle.Name = spz;
            vehicle.SPZ = spz;
            vehicle.VIN = vin;
            return vehicle;
        }

        /// <summary>
        /// Save returns the saved instance, which is kept so that its IDContact is the one used;
        /// PartnerInsert then returns the new partner's ID for the host's owner.
        /// </summary>
        private static (int IDContact, int IDPartner) NewCustomer(string name, string numID = null)
        {
            ContactCompany company = ContactCompany.New();
            company.Name = name;
            company.NumID = numID;
            company = (ContactCompany)company.Save();
            return (company.IDContact, PartnerInsert.Execute(Host.IDOwner, company.IDContact, 3010, Host.IDUser, 1, 1, 2));
        }

        // CT-1: a vehicle is saved and read back as a card and as vehicle infos with its brand, model series and the owner
        // whose partner links to it.
        [Fact]
        public void VehicleIsSavedAndReadAsInfo()
        {
            ContactVehicle first = NewVehicle("1AB2345", "VF1AAA00000000001");
            first.IDVehicleBrand = 10;
            first.IDVehicleModelSerie = 101;
            // Save returns the saved object, which carries the new IDContact.
            first = (ContactVehicle)first.Save();
            var customer = NewCustomer("Majitel s.r.o.");
            PartnerLinkCollection links = PartnerLinkCollection.New();
            links.IDPartner = customer.IDPartner;
            // The link goes from the customer to a new partner of contact type 1200, whose contact
            // is a PartnerVehicleEdit; the cast fails otherwise.
            var second = (PartnerVehicleEdit)links.AddNew(1200, PartnerLinkDirection.From2To, idPartnerLinkType: 2, idPartnerType: 3010).Contact;
            // The chained assignment gives the second vehicle the same text as name and plate.
            second.Name = second.SPZ = "2BC3456";
            second.IDVehicleBrand = 11;
            second.IDVehicleModelSerie = 111;
            links.Save();

            ContactVehicle fetched = ContactVehicle.Get(first.IDContact);
            // Country and kind are never set in this test, so 53 and 100 are expected to be filled
            // in by default or on save.
            Assert.Equal(("1AB2345", "VF1AAA00000000001", 53, 100), (fetched.SPZ, fetched.VIN, fetched.IDRegistrationCountry, fetched.IDVehicleKind));
            ContactVehicleInfo info = ContactVehicleInfo.Get(first.IDContact, Host.IDOwner);
            // The series is read as brand and series joined by " - "; the owner name is empty and
            // the inspection date null because no partner links to the first vehicle.
            Assert.Equal(("1AB2345", "Skoda", "Skoda - Octavia", "", null), (info.SPZ, info.BrandName, info.ModelSerie, info.OwnerName, info.STKDate));
            // The second vehicle's contact ID is only known through the saved link, so it is read
            // back from the customer's links.
            int idSecond = PartnerLinkCollection.Get(customer.IDPartner, PartnerLinkDirection.From2To).Single().IDContact;
            // Sorted by plate; only the linked vehicle carries the customer's name as owner.
            Assert.Equal(new[] { ("1AB2345", "Skoda", "Skoda - Octavia", ""), ("2BC3456", "Volkswagen", "Volkswagen - Golf", "Majitel s.r.o.") },
                ContactVehicleInfoCollection.Get(new[] { first.IDContact, idSecond }, Host.IDOwner).Select(v => (v.SPZ, v.BrandName, v.ModelSerie, v.OwnerName)).OrderBy(v => v.SPZ));
            // The owner's contact ID comes from the partner at the other end of the link.
            Assert.Equal(customer.IDContact, ContactVehicleInfo.Get(idSecond, Host.IDOwner).IDContactOwner);
        }

        [Fact]
        public void PartnerVehicleIsSavedAndFetched()
        {
            PartnerVehicleEdit vehicle = PartnerVehicleEdit.New();
            vehicle.Name = "3CD4567";
            vehicle.SPZ = "3CD4567";
            vehicle = (PartnerVehicleEdit)vehicle.Save();

            Assert.Equal("3CD4567", PartnerVehicleEdit.Get(vehicle.IDContact).SPZ);
        }

        [Theory]
        [InlineData("", "Licence plate is required.")]
        [InlineData("AB12", "Licence plate must be at least 5 characters long.")]
        [InlineData("ab12345", "Licence plate is not in the expected format.")]
        [InlineData("AB1234567", "Licence plate can not exceed 8 characters.")]
        public void VehicleWithBadPlateIsRefused(string spz, string reason)
        {
            // The rows cover an empty plate, one of 4 characters, one with lower-case letters and
            // one of 9 characters; EndsWith demands that the reason closes the message.
            var error = Assert.Throws<AvalancheException>(() => NewVehicle(spz).Save());
            Assert.EndsWith(": " + reason, error.Message);
        }

        // CT-2: the register's data is matched to the code lists (the fuel code trimmed), overwrites the vehicle and is kept as its register text.
        [Fact]
        public void VehicleIsFilledFromRegister()
        {
            // The brand is spelled with a diacritic and the fuel code has a trailing space, yet
            // both must still be matched to the code lists.
            RVMDCRClient.Register("TMJAD0FF2N7279156", new VehicleInfo { Brand = "Škoda", ModelSerieName = "Octavia", ModelName = "Octavia Combi",
                DateRegistration = new DateTime(2015, 3, 10), EngineMaxPower = 77, FuelType = "BA ", STKDate = new DateTime(2027, 3, 10),
                Items = new[] { new VehicleInfoItem { name = "color", label = "Colour", value = "blue" } } });
            ContactVehicle vehicle = NewVehicle("4DE5678", "TMJAD0FF2N7279156");

            // FindRegister loads the entry registered for this VIN; the test then runs the check
            // and the two overwrite steps in this order before saving.
            Assert.True(vehicle.FindRegister());
            Assert.True(vehicle.CanOverwriteByRegister());
            vehicle.OverwriteByRegister();
            vehicle.OverwriteDataByRegister();
            vehicle = (ContactVehicle)vehicle.Save();

            ContactVehicle fetched = ContactVehicle.Get(vehicle.IDContact);
            // The brand and series are matched to IDs 10 and 101, the same ones set by hand in
            // VehicleIsSavedAndReadAsInfo; the year is taken from the registration date and the
            // model from the longer model name.
            Assert.Equal((10, 101, 1, 2015, "Octavia Combi", 77), (fetched.IDVehicleBrand, fetched.IDVehicleModelSerie, fetched.IDVehicleFuel, fetched.ManufactureYear, fetched.Model, fetched.EngineMaxPower));
            // The card's BrandName is expected empty even though the brand ID is set.
            Assert.Equal(string.Empty, fetched.BrandName);
            // The register's extra items are kept as a contact text of type 1210, which must
            // contain the colour value.
            Assert.Contains("blue", fetched.ContactTextCollection.Single(t => t.IDTextType == 1210).Text);
        }

        [Theory]
        [InlineData(53, "UNKNOWNVIN0000000")]
        [InlineData(185, "TMJAD0FF2N7279156")]
        public void RegisterFindsNothingForUnknownVinOrForeignVehicle(int idRegistrationCountry, string vin)
        {
            // The first row uses an unregistered VIN; the second uses the VIN registered in
            // VehicleIsFilledFromRegister under country 185, and both must find nothing.
            Assert.False(ContactVehicleRegister.Get(idRegistrationCountry, vin).SuccesfullyLoaded);
        }

        // CT-3: a contact becomes a customer and a supplier; the partner is read and found by its contact in the role asked.
        [Fact]
        public void ContactBecomesCustomerPartner()
        {
            ContactVehicle vehicle = (ContactVehicle)NewVehicle("5EF6789").Save();
            int idPartner = PartnerInsert.Execute(Host.IDOwner, vehicle.IDContact, 3010, Host.IDUser, 1, 1, 2);
            // The same contact is made a partner a second time, in role 3020, and gets a second
            // partner ID.
            int idSupplier = PartnerInsert.Execute(Host.IDOwner, vehicle.IDContact, 3020, Host.IDUser, 1, 1, 2);

            Partner partner = Partner.Get(idPartner);
            Assert.Equal((vehicle.IDContact, 3010, true), (partner.IDContact, partner.IDObjectType, partner.Selected));
            // With a role list, the partner in that role is returned; with no list, the customer
            // partner is expected.
            Assert.Equal((idPartner, idSupplier, idPartner), (PartnerExists.Execute(vehicle.IDContact, new[] { 3010 }),
                PartnerExists.Execute(vehicle.IDContact, new[] { 3020 }), PartnerExists.Execute(vehicle.IDContact)));
        }

        // CT-3: a new vehicle is offered the roles; the one selected is saved as its partner and read back.
        [Fact]
        public void SelectedRoleIsSavedAsPartner()
        {
            PartnerVehicleEdit vehicle = PartnerVehicleEdit.New();
            vehicle.Name = vehicle.SPZ = "5EG6780";
            // A new vehicle is offered exactly these two roles, in this order, before anything is
            // saved.
            Assert.Equal(new[] { "CUSTOMER", "SUPPLIER" }, vehicle.PartnerCollection.Select(p => p.ObjectTypeCode));
            vehicle.PartnerCollection.Single(p => p.ObjectTypeCode == "CUSTOMER").Selected = true;
            vehicle = (PartnerVehicleEdit)vehicle.Save();

            // The collection also lists unselected roles, so Single picks the one that was
            // selected and saved.
            Partner customer = PartnerCollection.Get(vehicle.IDContact, 1200).Single(p => p.Selected);
            Assert.Equal((3010, vehicle.IDContact), (customer.IDObjectType, customer.IDContact));
            Assert.Equal(customer.IDPartner, PartnerExists.Execute(vehicle.IDContact));
            // int.MinValue marks that no supplier partner exists.
            Assert.Equal(int.MinValue, PartnerExists.Execute(vehicle.IDContact, new[] { 3020 }));
        }

        // CT-3: a vehicle linked to a customer is saved with its own partner and read from both ends of the link.
        [Fact]
        public void VehicleLinkedToCustomerIsReadFromBothEnds()
        {
            var customer = NewCustomer("Linka s.r.o.");
            PartnerLinkCollection links = PartnerLinkCollection.New();
            links.IDPartner = customer.IDPartner;
            PartnerLink link = links.AddNew(1200, PartnerLinkDirection.From2To, idPartnerLinkType: 2, idPartnerType: 3010);
            ((PartnerVehicleEdit)link.Contact).Name = ((PartnerVehicleEdit)link.Contact).SPZ = "6FH7891";
            // Saving the links saves the new vehicle, its partner and the link to the customer
            // together.
            links.Save();

            PartnerLink stored = PartnerLinkCollection.Get(customer.IDPartner, PartnerLinkDirection.From2To).Single();
            // The link is read with the plate as contact name, the vehicle contact type and the
            // link type name.
            Assert.Equal(("6FH7891", 1200, "Vehicle"), (stored.ContactName, stored.IDContactType, stored.PartnerLinkTypeName));
            // Read from the vehicle's own partner with direction None, the same link leads back to
            // the customer.
            Assert.Equal(("Linka s.r.o.", customer.IDPartner), PartnerLinkCollection.Get(stored.IDPartnerTo, PartnerLinkDirection.None).Select(l => (l.ContactName, l.IDPartnerFrom)).Single());
        }

        // CT-3: every partner text type is offered; a text written is kept for its contact only.
        [Fact]
        public void PartnerTextIsKeptForItsContact()
        {
            var first = NewCustomer("Texty s.r.o.");
            var second = NewCustomer("Bez textu s.r.o.");
            PartnerTextCollection texts = PartnerTextCollection.Get(first.IDContact);
            // Both text types are offered even before any text has been written.
            Assert.Equal(new[] { "Note", "Warning" }, texts.Select(t => t.TextTypeName));
            texts.Single(t => t.IDTextType == 3102).Text = "Pays late";
            texts.Save();

            Assert.Equal("Pays late", PartnerTextCollection.Get(first.IDContact).Single(t => t.IDTextType == 3102).Text);
            // The second customer has no texts, so every offered entry must be empty.
            Assert.All(PartnerTextCollection.Get(second.IDContact), t => Assert.Empty(t.Text));
        }

        // CT-3: a contact's positions come from the position tree; in a unique group selecting one unselects the other.
        [Fact]
        public void PartnerPositionIsSelectedOncePerUniqueGroup()
        {
            var customer = NewCustomer("Pozice s.r.o.");
            PartnerPositionTreeCollection positions = PartnerPositionTreeCollection.Get(customer.IDContact);
            // The visibility is set for the customer role before positions are picked.
            positions.PartnerTypeVisibility(new List<int> { 3010 });
            positions.Single(p => p.Name == "Director").Selected = true;
            // Both positions are in one unique group, so selecting the deputy unselects the
            // director and only the later choice is saved.
            positions.Single(p => p.Name == "Deputy director").Selected = true;
            positions.Save();

            Assert.Equal(new[] { "Deputy director" }, PartnerPositionTreeCollection.Get(customer.IDContact).Where(p => p.Selected).Select(p => p.Name));
        }

        // CT-3: partner summaries of the listed contacts only.
        [Fact]
        public void PartnerInfosOfListedContactsAreRead()
        {
            var first = NewCustomer("Info Alfa s.r.o.");
            var second = NewCustomer("Info Beta s.r.o.");
            NewCustomer("Info Gama s.r.o.");

            // The contact IDs are passed as one comma-separated string; the third customer is not
            // listed and must not appear.
            PartnerInfoCollection infos = PartnerInfoCollection.Get(first.IDContact + "," + second.IDContact);
            Assert.Equal(new[] { (first.IDPartner, "Info Alfa s.r.o."), (second.IDPartner, "Info Beta s.r.o.") }, infos.Select(i => (i.IDPartner, i.Name)).OrderBy(i => i.Name));
        }

        [Fact]
        public void PartnerOfUnknownOrUnsetContactIsNotFound()
        {
            // An unknown contact gives int.MinValue, while int.MinValue itself as the contact is
            // refused with ArgumentNullException.
            Assert.Equal(int.MinValue, PartnerExists.Execute(987654));
            Assert.Throws<ArgumentNullException>(() => PartnerExists.Execute(int.MinValue));
        }

        // CT-4: the selector picks the owner's anonymous partner; searches it cannot run are refused.
        [Fact]
        public void SelectorPicksAnonymousPartner()
        {
            PartnerSelector selector = PartnerSelector.Get(3010, PartnerSelector.SelectionMode.Existing, int.MinValue);
            selector.Search(PartnerSelector.SelectedType.Anonymous);

            // The anonymous partner is expected to be partner 40 of contact 4, with company
            // country 53.
            Assert.Equal(("PartnerCustomerSelector", 40, 4, 53), (selector.Code, selector.IDPartner, selector.IDContact, selector.CompanyIDCountry));
            Assert.False(string.IsNullOrEmpty(selector.SelectedPartner));
        }

        [Fact]
        public void SelectorRefusesSearchWithoutItsInputs()
        {
            PartnerSelector selector = PartnerSelector.Get(3010, PartnerSelector.SelectionMode.Existing, 53);
            selector.PersonFirstName = "Jan";
            selector.PersonLastName = "Novák";

            // Names alone let neither search run: the company search gets no number and the person
            // search no birthday.
            Assert.False(selector.CanSearch(PartnerSelector.SelectedType.Company));
            Assert.False(selector.CanSearch(PartnerSelector.SelectedType.Person));
            // Search returns false instead of throwing when it cannot run.
            Assert.Equal(false, selector.Search(PartnerSelector.SelectedType.Person));
        }

        // CT-4: hints and the quick search find the owner's partners by name or number, less the numbers excluded.
        [Fact]
        public void PartnersAreFoundByNameOrNumber()
        {
            var first = NewCustomer("Hledany Alfa s.r.o.", "42000001");
            var second = NewCustomer("Hledany Beta s.r.o.", "42000002");

            // The name is matched in any letter case; the null filters restrict nothing.
            Assert.Equal(new[] { first.IDPartner, second.IDPartner }, PartnerHintCollection.Get("hledany", null, null, null).Select(h => h.IDPartner).OrderBy(id => id));
            // The wildcard matches both numbers, the role filter keeps customers, and the excluded
            // number drops the first company, so only the second remains, with a single role.
            PartnerHint hint = PartnerHintCollection.Get("4200000*", new[] { 3010 }, null, new[] { "42000001" }).Single();
            Assert.Equal((second.IDContact, 3010), (hint.IDContact, hint.IDRoleList.Single()));
            // The quick search returns text in which the found partner appears as an IDPartner
            // attribute.
            Assert.Contains($"IDPartner=\"{first.IDPartner}\"", PartnerQuickSearch.Execute("Hledany Alfa"));
            // Both companies are customers only, so asking for role 3020 finds nothing.
            Assert.Empty(PartnerHintCollection.Get("hledany", new[] { 3020 }, null, null));
        }

        // CT-4: partner vehicles are found by plate.
        [Fact]
        public void PartnerVehiclesAreFoundByPlate()
        {
            PartnerVehicleEdit vehicle = PartnerVehicleEdit.New();
            vehicle.Name = vehicle.SPZ = "7GJ8902";
            // Selecting the customer role makes the vehicle a partner, so the plate searches below
            // can find it.
            vehicle.PartnerCollection.Single(p => p.IDObjectType == 3010).Selected = true;
            vehicle = (PartnerVehicleEdit)vehicle.Save();

            // A partial plate in lower case still finds the vehicle.
            Assert.Equal(vehicle.IDContact, PartnerVehicleHintCollection.Get("7gj").Single().IDContact);
            Assert.Contains($"IDContact=\"{vehicle.IDContact}\"", PartnerVehicleQuickSearch.Execute("7GJ8"));
            // "7GJ9" is not a beginning of the plate, so the result holds no contact at all.
            Assert.DoesNotContain("IDContact", PartnerVehicleQuickSearch.Execute("7GJ9"));
        }

        // CT-4: the selector finds a company by its number and a person by name and birthday, partner or not.
        [Fact]
        public void SelectorFindsCompanyAndPersonWithTheirPartners()
        {
            var company = NewCustomer("Vybrana s.r.o.", "43000001");
            ContactPersonEdit person = ContactPersonEdit.New(53);
            person.FirstName = "Karel";
            person.LastName = "Vybraný";
            person.BornDay = 8;
            person.BornMonth = 9;
            person.BornYear = 1970;
            person.ContactAddressPost.ZIP = "11000";
            person = (ContactPersonEdit)person.Save();
            PartnerSelector selector = PartnerSelector.Get(3010, PartnerSelector.SelectionMode.Existing, int.MinValue);

            selector.CompanyNumID = "43000001";
            selector.Search(PartnerSelector.SelectedType.Company);
            // The search by number yields two rows: the company with its partner first, then a row
            // with state None.
            Assert.Equal(new[] { PartnerSelector.ResultState.ContactAndPartnerExists, PartnerSelector.ResultState.None }, selector.PartnerSelectorCompanyCollection.Select(c => c.ResultState));
            Assert.Equal(company.IDPartner, selector.PartnerSelectorCompanyCollection[0].ExistingPartner());
            // The selector takes the found company as its selected partner.
            Assert.Equal((company.IDPartner, "Vybrana s.r.o."), (selector.IDPartner, selector.SelectedPartner));

            selector.PersonFirstName = "karel";
            selector.PersonLastName = "Vybraný";
            selector.PersonBornDay = 8;
            selector.PersonBornMonth = 9;
            // The first name is matched in any letter case and no birth year is given; the person
            // has no partner yet, so only the contact exists.
            selector.Search(PartnerSelector.SelectedType.Person);
            Assert.Equal((person.IDContact, PartnerSelector.ResultState.ContactExistsOnly), (selector.PartnerSelectorPersonCollection[0].IDContact, selector.PartnerSelectorPersonCollection[0].ResultState));
            Assert.Equal(2, selector.PartnerSelectorPersonCollection.Count);

            // A birthday that is no date (31 April) finds nobody.
            selector.PersonBornDay = 31;
            selector.PersonBornMonth = 4;
            selector.PersonBornYear = 1970;
            // A birthday that is no real date must leave a single row with state None.
            selector.Search(PartnerSelector.SelectedType.Person);
            Assert.Equal(new[] { PartnerSelector.ResultState.None }, selector.PartnerSelectorPersonCollection.Select(p => p.ResultState));
        }

        // CT-5: bank accounts are saved with their company.
        [Fact]
        public void BankAccountsAreSavedWithCompany()
        {
            ContactCompanyEdit company = ContactCompanyEdit.New();
            company.Name = "Banka s.r.o.";
            // Currencies 1 and 2 are shown as CZK and EUR in the descriptions read below.
            foreach (var (account, bank, currency) in new[] { ("19-123/0800", "Česká spořitelna", 1), ("2200/2010", "Fio banka", 2) })
            {
                ContactBankAccount item = company.ContactBankAccountCollection.AddNew();
                item.BankAccount = account;
                item.BankName = bank;
                item.IDCurrency = currency;
            }
            company = (ContactCompanyEdit)company.Save();

            // Each description joins account, bank name and currency code with " | "; they are
            // sorted because the read order is not fixed.
            Assert.Equal(new[] { "19-123/0800 | Česká spořitelna | CZK", "2200/2010 | Fio banka | EUR" },
                ContactBankAccountCollection.Get(company.IDContact).Select(a => a.FullDescription).OrderBy(d => d));
        }

        [Fact]
        public void BankAccountWithoutBankNameIsRefused()
        {
            ContactCompanyEdit company = ContactCompanyEdit.New();
            company.Name = "Bez banky s.r.o.";
            ContactBankAccount item = company.ContactBankAccountCollection.AddNew();
            item.BankAccount = "123/0100";
            item.IDCurrency = 1;

            // The bank account is checked as part of the company, so saving the company fails on
            // its missing bank name.
            var error = Assert.Throws<AvalancheException>(() => company.Save());
            Assert.EndsWith(": Bank name is required.", error.Message);
        }

        // CT-6: precalculated opening times are stored and read back per contact.
        [Fact]
        public void OpeningTimesAreStoredAndRead()
        {
            ContactVehicle contact = (ContactVehicle)NewVehicle("6FG7890").Save();
            // The collection starts empty; AddNew adds one day per call for the contact, and
            // Update writes them all.
            ContactOpeningTimePrecalcCollection times = ContactOpeningTimePrecalcCollection.Empty();
            times.AddNew(contact.IDContact, new DateTime(2026, 5, 4), "08:00", "17:00");
            times.AddNew(contact.IDContact, new DateTime(2026, 5, 5), "09:00", "12:00");
            times.Update();

            Assert.Equal(new[] { "08:00-17:00", "09:00-12:00" },
                ContactOpeningTimePrecalcCollection.Get(new[] { contact.IDContact }).OrderBy(t => t.Date).Select(t => t.TimeFrom + "-" + t.TimeTo));
        }

        // CT-7: a work requirement with its plan is booked and moved; document lines book their own plans; the plans of the
        // branch's work sources and a document's lines are read with their work, a document's work sources by its lines.
        [Fact]
        public void WorkIsPlannedAndMoved()
        {
            DateTime day = new DateTime(2026, 6, 1);
            // This form books a new requirement with its plan on work source 1 and returns their
            // IDs with a conflict flag.
            var booked = WorkPlanUpdate.Execute(1, 1, "TC", "Tyre change", "Summer tyres", day.AddHours(8), day.AddHours(9), null, false);
            // This form moves the existing requirement and plan to a later hour; the same IDs and
            // no conflict must come back.
            var moved = WorkPlanUpdate.Execute(booked.idWorkRequirement, booked.idWorkPlan, 1, int.MinValue, "TC", "Tyre change", "Summer tyres", day.AddHours(10), day.AddHours(11), int.MinValue, null, false);
            // The booking on work source 3 is expected not to show up in WorkPlanCollection.Get
            // below.
            WorkPlanUpdate.Execute(1, 3, "TC", "Tyre change", null, day.AddHours(8), day.AddHours(9), null, false);
            Assert.Equal((booked.idWorkRequirement, booked.idWorkPlan, false), moved);

            // Each document line books its own plan when saved, and AddWorkLine returns the line
            // with its IDs filled in.
            FlowWork line = AddWorkLine(5001, 2, "GEO", "Wheel alignment", day.AddHours(12), day.AddHours(13));
            FlowWork otherLine = AddWorkLine(5002, 1, "TC", "Tyre change", day.AddHours(14), day.AddHours(15));
            // The plan's document comes back through the out parameter.
            WorkPlanDocSelect.Execute(line.IDWorkPlan, out int idDoc);
            Assert.Equal(5001, idDoc);
            Assert.Equal((day.AddHours(12), "GEO", "Wheel alignment"), FlowWorkCollection.Get(5001).Select(l => (l.DateTimeFrom, l.WorkCode, l.WorkName)).Single());

            // The moved plan is read at its new hour, 10, next to the plans booked by both
            // document lines.
            Assert.Equal(new[] { (booked.idWorkPlan, 1, 10, "TC", "Tyre change"), (line.IDWorkPlan, 2, 12, "GEO", "Wheel alignment"), (otherLine.IDWorkPlan, 1, 14, "TC", "Tyre change") },
                WorkPlanCollection.Get().Where(p => p.DateTimeFrom.Date == day).OrderBy(p => p.DateTimeFrom).Select(p => (p.IDWorkPlan, p.IDWorkSource, p.DateTimeFrom.Hour, p.WorkCode, p.WorkName)));

            FlowWorkSourceCollection sources = FlowWorkSourceCollection.New();
            sources.AddNew(line.ID, 1);
            sources.AddNew(line.ID, 2);
            sources.AddNew(otherLine.ID, 1);
            sources.Update();
            // Reading by document 5001 returns only the two sources of its own line, not the one
            // added to the other document's line.
            Assert.Equal(new[] { (line.ID, 1), (line.ID, 2) }, FlowWorkSourceCollection.Get(5001).Select(s => (s.IDFlow, s.IDWorkSource)));

            // A document's work line that is removed is gone.
            FlowWorkCollection otherLines = FlowWorkCollection.Get(5002);
            otherLines.Remove(otherLines.Single());
            // Update deletes the removed line, so the document has no work lines left.
            otherLines.Update();
            Assert.Empty(FlowWorkCollection.Get(5002));
        }

        /// <summary>
        /// Conflicts are allowed unless the caller says otherwise; Add(int.MinValue) makes a new
        /// line, and after Update its ID and IDWorkPlan are read by the callers.
        /// </summary>
        private static FlowWork AddWorkLine(int idDoc, int idWorkSource, string code, string name, DateTime from, DateTime till, bool allowConflict = true)
        {
            FlowWorkCollection lines = FlowWorkCollection.New(idDoc);
            FlowWork line = lines.Add(int.MinValue);
            line.IDWorkType = 1;
            line.IDWorkSource = idWorkSource;
            line.WorkCode = code;
            line.WorkName = name;
            line.DateTimeFrom = from;
            line.DateTimeTill = till;
            line.AllowConflict = allowConflict;
            lines.Update();
            return line;
        }

        // CT-7: a plan overlapping a live plan of its work source is rolled back unless conflicts are allowed; a document line
        // overlapping one is refused unless it allows conflicts.
        [Fact]
        public void OverlappingWorkIsRolledBackUnlessAllowed()
        {
            DateTime day = new DateTime(2026, 6, 2);
            var first = WorkPlanUpdate.Execute(1, 1, "TC", "Tyre change", null, day.AddHours(8), day.AddHours(10), null, false);
            // The hours 9 to 11 overlap the first plan's 8 to 10 on the same source, so this plan
            // reports a conflict and is rolled back.
            var refused = WorkPlanUpdate.Execute(1, 1, "TC", "Tyre change", null, day.AddHours(9), day.AddHours(11), null, false);
            var otherSource = WorkPlanUpdate.Execute(1, 2, "TC", "Tyre change", null, day.AddHours(9), day.AddHours(11), null, false);
            // With conflicts allowed, the overlapping plan is kept and still reports the conflict.
            var allowed = WorkPlanUpdate.Execute(1, 1, "TC", "Tyre change", null, day.AddHours(9), day.AddHours(11), null, true);

            Assert.Equal((false, true, false, true), (first.hasConflict, refused.hasConflict, otherSource.hasConflict, allowed.hasConflict));
            // What remains is the 8 o'clock plan and the allowed 9 o'clock plan on source 1 and
            // the plan on source 2; the refused plan is gone.
            Assert.Equal(new[] { (1, 8), (1, 9), (2, 9) },
                WorkPlanCollection.Get().Where(p => p.DateTimeFrom.Date == day).OrderBy(p => p.DateTimeFrom).ThenBy(p => p.IDWorkSource).Select(p => (p.IDWorkSource, p.DateTimeFrom.Hour)));

            // The hours 7 to 9 overlap the first plan on source 1, and this line does not allow
            // conflicts, so saving throws the conflict warning.
            var error = Assert.Throws<AvalancheException>(() => AddWorkLine(5003, 1, "TC", "Tyre change", day.AddHours(7), day.AddHours(9), false));
            Assert.Equal(BRATEREX.Library.Properties.Resources.WorkPlan_HasConflictWarning, error.Message);
        }

        [Fact]
        public void MovingWorkOfUnknownRequirementIsRefused()
        {
            // No requirement 987654 exists, so moving its work is refused with the message for a
            // deleted plan.
            var error = Assert.Throws<AvalancheException>(() => WorkPlanUpdate.Execute(987654, int.MinValue, 1, 1, "TC", "Tyre change", null,
                DateTime.Today.AddHours(8), DateTime.Today.AddHours(9), 1, null, false));
            Assert.Equal(BRATEREX.Library.Properties.Resources.WorkPlanUpdate_WorkPlanDeleted, error.Message);
        }

        [Fact]
        public void WorkSourcesAndTypesAreRead()
        {
            // Each dial is read by its code and picked by the code of one entry, checking its list
            // of linked IDs or its parent.
            Assert.Equal(new[] { 1, 2 }, WorkSourceDial.Get("WorkSourceX").Single(s => s.Code == "LIFT1").IDWorkTypeList);
            Assert.Equal(new[] { 2001 }, WorkTypeDial.Get("WorkTypeX").Single(t => t.Code == "GEOMETRY").IDWorkSourceTypeList);
            Assert.Equal(2000, WorkSourceTypeDial.Get("WorkSourceTypeX").Single(t => t.Code == "LIFT").IDParent);
        }
    }
}
