/*
 * Tests for web-shop customers: saving and reading customer cards and addresses, project
 * registrations, password hashing, sign-in, tokens and identity fetching. Most tests start from
 * NewCustomer, which saves a customer with one registration in project 1 and one login. NewLogin
 * keeps logins, e-mails and company numbers unique in the shared host database. Lookups expect
 * int.MinValue when nothing matches, and the sign-in tests rely on the hashes that the project's
 * algorithm produces when a login is added.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AvalancheX;
using AvalancheX.Security;
using BRATEREX.Library.Properties;
using VELVITO.Example;
using VELVITO.Library.Common;
using VELVITO.Library.Core;
using Xunit;
using ContactCustomerEdit = VELVITO.Library.Common.ContactCustomerEdit;

namespace VELVITO.Library.Tests
{
    /// <summary>Web-shop customers: registrations, password hashes, sign-in and the customer card (jobs C-11 to C-14).</summary>
    public class CustomerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the host is started before each one.
        /// </summary>
        public CustomerTests() => Host.Start();

        /// <summary>A login (and e-mail name) no other test uses.</summary>
        private static string NewLogin() => "c" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>A saved web customer with a company name, a mobile phone and the attribute "Newsletter" ticked, registered in project 1 with
        /// e-mail login@example.com and one login.</summary>
        private static ContactCustomerEdit NewCustomer(string login, string password, string numID = null)
        {
            // The customer is never reassigned after Save, so callers read IDContact from this
            // same instance.
            ContactCustomerEdit customer = ContactCustomerEdit.New();
            customer.FirstName = "Jan";
            customer.LastName = "Novák";
            customer.NumID = numID;
            customer.CompanyName = "Novák Pneu";
            customer.ContactAddressPost.Street = "Hauptstraße 1";
            customer.ContactAddressPost.City = "Berlin";
            customer.ContactAddressPost.ZIP = "10115";
            customer.ContactPhoneCollection.Mobil = "777123456";
            // Single expects the new customer to offer exactly one attribute with ID 301. Ticking
            // it is checked later against its siblings 300 and 302.
            customer.ObjectAttributeTreeCollection.Single(a => a.ID == 301).Selected = true;
            // The argument is the project ID. The e-mail and login on this registration are what
            // the sign-in tests later look up.
            ProjectCustomer registration = customer.ProjectCustomerCollection.AddNew(1);
            registration.Email = login + "@example.com";
            registration.AuthenticationCollection.AddNew(login, password);
            customer.Save();
            return customer;
        }

        // C-14
        [Fact]
        public void CustomerIsSavedWithAddressAndRegistrationAndFoundByNumID()
        {
            string login = NewLogin();
            // The login is also used as the company number, so the lookup by number hits only this
            // customer.
            ContactCustomerEdit saved = NewCustomer(login, "secret", login);

            ContactCustomerEdit fetched = ContactCustomerEdit.Get(saved.IDContact);
            Assert.Equal("Novák Jan", fetched.Name);
            Assert.Equal(("Berlin", "777123456"), (fetched.ContactAddressPost.City, fetched.ContactPhoneCollection.Mobil));
            // Only attribute 301, the one ticked in NewCustomer, comes back selected.
            Assert.Equal(new[] { (300, false), (301, true), (302, false) }, fetched.ObjectAttributeTreeCollection.Select(a => (a.ID, a.Selected)));
            Assert.True(fetched.IsRegistered(1));
            Assert.False(fetched.IsRegistered(2));
            Assert.Equal(login, fetched.ProjectCustomerCollection.Single().AuthenticationCollection.Single().Login);
            var request = new System.Xml.XmlDocument();
            // The request holds two PC elements, each with its own Authentication.
            request.LoadXml("<R><PC><Authentication><Login>a</Login><Password>p</Password></Authentication></PC><PC><Authentication><Login>b</Login><Password>q</Password></Authentication></PC></R>");
            ProjectCustomer fromRequest = fetched.ProjectCustomerCollection.AddNew(2);
            // Only the first PC element is passed, so only login "a" is expected to be filled.
            fromRequest.FillDataFromXml(request.DocumentElement.FirstChild, null);
            Assert.Equal(new[] { "a" }, fromRequest.AuthenticationCollection.Select(a => a.Login));
            // Lookup by company number in country 53 finds the customer.
            Assert.Equal(saved.IDContact, ContactCustomerIDSelect.Execute(53, login));
            ContactCustomerInfo info = ContactCustomerInfo.Get(saved.IDContact, 1);
            Assert.Equal((login, "Novák Jan"), (ContactCustomer.Get(saved.IDContact).NumID, info.FullName));
            Assert.Equal(("Berlin", "10115", login + "@example.com", "777123456"), (info.City, info.ZIP, info.EMail, info.Phone));
        }

        [Fact]
        public void CustomerContactIsFoundByNumIDOnlyInTheCountryOfItsAddress()
        {
            string login = NewLogin();
            int idContact = NewCustomer(login, "secret", login).IDContact;

            Assert.Equal(idContact, ContactCustomerIDSelect.Execute(53, login));
            // The same number in country 185 finds nothing. A number only matches in the country
            // of the customer's address, and that address was saved with no country set.
            Assert.Equal(int.MinValue, ContactCustomerIDSelect.Execute(185, login));
        }

        [Fact]
        public void DeliveryAndInvoiceAddressesAreSavedAndFetchedBack()
        {
            ContactCustomerDeliveryAddressEdit delivery = ContactCustomerDeliveryAddressEdit.New();
            delivery.FirstName = "Eva";
            delivery.LastName = "Malá";
            delivery.ContactAddressPost.City = "Praha";
            delivery.ContactAddressPost.ZIP = "11000";
            delivery.Save();
            ContactCustomerInvoiceAddressEdit invoice = ContactCustomerInvoiceAddressEdit.New();
            // FillData maps the plain data object onto the edit object, including the address
            // country given as a code.
            invoice.FillData(new ContactCustomerInvoiceAddressData
            {
                CompanyName = "Pneu s.r.o.", NumID = "87654321", Address = new ContactCustomerAddressData { Street = "Nádražní 3", City = "Brno", ZIP = "60200", CountryCode = "SK" }
            });
            invoice.Save();

            ContactCustomerDeliveryAddressEdit deliveryFetched = ContactCustomerDeliveryAddressEdit.Get(delivery.IDContact);
            Assert.Equal(("Malá Eva", "Praha"), (deliveryFetched.Name, deliveryFetched.ContactAddressPost.City));
            ContactCustomerInvoiceAddressEdit invoiceFetched = ContactCustomerInvoiceAddressEdit.Get(invoice.IDContact);
            Assert.Equal(("Pneu s.r.o.", "87654321"), (invoiceFetched.Name, invoiceFetched.NumID));
            // The country code "SK" is expected to turn into IDCountry 185.
            Assert.Equal(("Brno", 185), (invoiceFetched.ContactAddressPost.City, invoiceFetched.ContactAddressPost.IDCountry));
        }

        [Fact]
        public void CustomerWithoutLastNameAndInvoiceWithoutCompanyAreNotSaved()
        {
            ContactCustomerEdit customer = ContactCustomerEdit.New();
            customer.FirstName = "Jan";
            // The refusal message is expected to name the last-name field through its resource
            // text.
            Assert.Contains(Resources.ContactPerson_LastName, Assert.Throws<AvalancheException>(() => customer.Save()).Message);

            ContactCustomerInvoiceAddressEdit invoice = ContactCustomerInvoiceAddressEdit.New();
            invoice.NumID = "12345678";
            // An invoice address with only a number is refused for the missing company name.
            Assert.Contains(Resources.ContactCompany_Name, Assert.Throws<AvalancheException>(() => invoice.Save()).Message);
        }

        // C-11
        [Fact]
        public async System.Threading.Tasks.Task RegistrationsAreSavedAndCustomersFoundByEMailAndLogin()
        {
            string login = NewLogin();
            int idCustomer = NewCustomer(login, "secret", login).IDContact;
            ProjectCustomerCollection registrations = ProjectCustomerCollection.Get(idCustomer);
            // A second registration in project 2 is added with its own e-mail.
            registrations.AddNew(2).Email = login + "@pneu.example.com";
            registrations.Save();

            ProjectCustomerCollection fetched = await ProjectCustomerCollection.GetAsync(idCustomer);
            Assert.Equal(new[] { "PNEU", "VELVITO" }, fetched.Select(r => r.ProjectName).OrderBy(n => n));
            // E-mail lookup is per project, so the project-2 address finds the customer in project
            // 2.
            Assert.Equal(idCustomer, ProjectCustomerByEmailSelect.Execute(2, login + "@pneu.example.com"));
            Assert.Equal(idCustomer, await ProjectCustomerByLoginSelect.ExecuteAsync(1, login));
            ProjectCustomerInfo info = ProjectCustomerInfo.Get(1, idCustomer);
            Assert.Equal(("Novák Jan", "Jan", "Novák", "Novák Pneu", login, "Hauptstraße 1", "Berlin", "10115", "CZ", login + "@example.com", "777123456"),
                (info.Name, info.FirstName, info.LastName, info.CompanyName, info.NumID, info.Street, info.City, info.ZIP, info.CountryCode, info.Email, info.Phone));
            Assert.Equal(login + "@pneu.example.com", ProjectCustomerInfo.Get(2, idCustomer).Email);
            // The customer has no registration in project 3, so reading its info there throws.
            Assert.Throws<AvalancheException>(() => ProjectCustomerInfo.Get(3, idCustomer));
            fetched.Remove(fetched.Single(r => r.IDProject == 2));
            // Removing the project-2 registration and saving deletes it, which leaves only project
            // 1.
            fetched.Save();
            Assert.Equal(new[] { 1 }, ProjectCustomerCollection.Get(idCustomer).Select(r => r.IDProject));
        }

        [Fact]
        public async System.Threading.Tasks.Task CustomerIsFoundByNumIDOnlyInItsProjectAndCountry()
        {
            string login = NewLogin();
            int idCustomer = NewCustomer(login, "secret", login).IDContact;

            // Both the project and the country must match: project 1 with country 53 finds the
            // customer, the other two pairings return int.MinValue.
            Assert.Equal(idCustomer, ProjectCustomerByNumIDSelect.Execute(1, 53, login));
            Assert.Equal(int.MinValue, await ProjectCustomerByNumIDSelect.ExecuteAsync(1, 185, login));
            Assert.Equal(int.MinValue, ProjectCustomerByNumIDSelect.Execute(2, 53, login));
        }

        [Theory]
        [InlineData(2, "Customer", "ChangePassword", false)]
        [InlineData(3, "Customer", "Orders", false)]
        [InlineData(3, "Vehicle", "List", true)]
        public void ProjectMayCallWhatItsToolTreeAllows(int idProject, string controller, string method, bool allowed)
        {
            // Permission is decided per project, controller and method from the project's tool
            // tree.
            Assert.Equal(allowed, ProjectUserToolDial.Get("ProjectUserToolX").HasPermission(idProject, controller, method));
        }

        // C-12
        [Fact]
        public void PasswordHashIsSaltedSHA256OfTheProjectAlgorithm()
        {
            (int idHashAlgo, string hash, string salt) = ProjectCustomerAuthentication.PasswordHash(1, "heslo");

            // Project 1 hashes with algorithm 40.
            Assert.Equal(40, idHashAlgo);
            // The salt is 64 uppercase hex digits, which is 32 bytes.
            Assert.Matches("^[0-9A-F]{64}$", salt);
            byte[] bytes = Convert.FromHexString(salt).Concat(Encoding.UTF8.GetBytes("heslo")).ToArray();
            // The expected hash is the uppercase hex of SHA-256 over the salt bytes followed by
            // the UTF-8 password. Convert.ToHexString gives uppercase, matching the stored form.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(bytes)), hash);
            Assert.Equal(hash, ProjectCustomerAuthenticationCheckSalt.GetSaltedPassword(40, "heslo", salt));
            // Algorithm 10 returns the password unchanged.
            Assert.Equal("heslo", HashAlgo.Get("HashAlgoX").GetEntry("ID", 10).GetHash("heslo"));
        }

        [Theory]
        [InlineData(2, int.MinValue, true)]
        [InlineData(1, 10, true)]
        [InlineData(3, int.MinValue, false)]
        public async System.Threading.Tasks.Task PasswordHashTakesAlgorithm40ForPlainOrUnsetAndHashesOnlyWhereTheProjectDoes(int idProject, int idHashAlgo, bool hashed)
        {
            (int usedAlgo, string hash, string salt) = await ProjectCustomerAuthentication.PasswordHashAsync(idProject, "heslo", idHashAlgo);

            // All three cases report algorithm 40, including an unset value and algorithm 10.
            Assert.Equal(40, usedAlgo);
            // Project 3 still reports 40 but returns the password unhashed. The other projects
            // return the salted hash computed with the salt that was handed back.
            Assert.Equal(hashed ? HashAlgo.Get("HashAlgoX").GetEntry("ID", 40).GetHash("heslo", salt) : "heslo", hash);
        }

        // C-13
        [Fact]
        public async System.Threading.Tasks.Task CustomerSignsInWithLoginAndPasswordOnly()
        {
            string login = NewLogin();
            int idCustomer = NewCustomer(login, "secret").IDContact;
            var authenticator = new ProjectCustomerAuthenticator();

            // The project can be named by its code as well as by its ID.
            ProjectCustomerAuthenticatorResult result = authenticator.Authentication("VELVITO", login, "secret");
            Assert.Equal((true, idCustomer, 40), (result.IsAuthenticated, result.IDCustomer, result.IDHashAlgo));
            // The password check is case-sensitive.
            Assert.False(authenticator.Authentication(1, login, "Secret").IsAuthenticated);
            // The customer has no login in project 2.
            Assert.False(authenticator.Authentication(2, login, "secret").IsAuthenticated);
            Assert.Equal(idCustomer, await ProjectCustomerAuthenticationEmailCheck.ExecuteAsync(1, login + "@example.com"));
            Assert.Equal(int.MinValue, ProjectCustomerAuthenticationEmailCheck.Execute(2, login + "@example.com"));
        }

        [Fact]
        public void LoginWithTheSamePasswordForTwoCustomersSignsNoneIn()
        {
            string login = NewLogin();
            int idFirst = NewCustomer(login, "secret").IDContact;
            int idSecond = NewCustomer(NewLogin(), "other").IDContact;
            // A second login is added to the second customer, reusing the first customer's login
            // and password.
            ProjectCustomerAuthenticationCollection logins = ProjectCustomerAuthenticationCollection.Get(1, idSecond);
            logins.AddNew(login, "secret");
            logins.Save();

            Assert.Equal(2, ProjectCustomerAuthenticationCollection.Get(1, idSecond).Count);
            Assert.Equal(new[] { idFirst, idSecond }, ProjectCustomerAuthenticationCollection.Get(1, new[] { login }).Select(a => a.IDCustomer).OrderBy(id => id));
            // The login and password now match two customers, so neither is signed in.
            Assert.False(new ProjectCustomerAuthenticator().Authentication(1, login, "secret").IsAuthenticated);
        }

        [Fact]
        public void TokenIsClosedOnceAndAnExpiredTokenIsRefused()
        {
            string login = NewLogin();
            int idCustomer = NewCustomer(login, "secret").IDContact;
            // The overload without an expiry is closed immediately below.
            string token = ProjectCustomerTokenOpen.Execute(1, idCustomer);

            ProjectCustomerTokenCloseData data = ProjectCustomerTokenClose.Execute(1, token);
            Assert.Equal((idCustomer, login + "@example.com", "Jan", "Novák"), (data.IDCustomer, data.Email, data.FirstName, data.LastName));
            // A token can be closed only once. The second close throws.
            Assert.ThrowsAny<Exception>(() => ProjectCustomerTokenClose.Execute(1, token));
            string expired = ProjectCustomerTokenOpen.Execute(1, idCustomer, DateTime.Now.AddMinutes(-1));
            // A token opened with an expiry already in the past is refused.
            Assert.ThrowsAny<Exception>(() => ProjectCustomerTokenClose.Execute(1, idCustomer, expired));
        }

        [Fact]
        public void PasswordIsChangedByAnOpenTokenOnce()
        {
            string login = NewLogin();
            int idCustomer = NewCustomer(login, "secret").IDContact;
            string token = ProjectCustomerTokenOpen.Execute(1, idCustomer, DateTime.Now.AddHours(1));

            // The change returns the customer's ID and e-mail and stores the new password hash.
            Assert.Equal((idCustomer, login + "@example.com"), ProjectCustomerAuthenticationChangeByToken.Execute("VELVITO", token, "changed"));
            var authenticator = new ProjectCustomerAuthenticator();
            Assert.True(authenticator.Authentication(1, login, "changed").IsAuthenticated);
            Assert.False(authenticator.Authentication(1, login, "secret").IsAuthenticated);
            // The token was used up by the first change, so a second change returns int.MinValue
            // as the ID.
            Assert.Equal(int.MinValue, ProjectCustomerAuthenticationChangeByToken.Execute("VELVITO", token, "again").IDCustomer);
        }

        [Fact]
        public void IdentityIsFetchedForALoginOrAnOpenTokenOfTheLogin()
        {
            string login = NewLogin();
            int idCustomer = NewCustomer(login, "secret").IDContact;
            var fetcher = new ProjectCustomerIdentityFetcher(new ProjectCustomerAuthenticator());
            // A token identity carries the token first and the login second.
            IdentityParams ByToken(string token, string tokenLogin) => new IdentityParams { IdentityType = IdentityType.Token, FirstParam = token, SecondParam = tokenLogin };

            IdentityData identity = fetcher.Fetch(new IdentityParams { IdentityType = IdentityType.Login, FirstParam = login, SecondParam = "secret" });
            // Owner and branch come from the host, and the user name is built last name then first
            // name.
            Assert.Equal((true, idCustomer, Host.IDOwner, Host.IDBranch, "Novák Jan"), (identity.IsAuthenticated, identity.IDUser, identity.IDOwner, identity.IDBranch, identity.UserName));
            Assert.True(identity.IDSession > 0);
            Assert.False(fetcher.Fetch(new IdentityParams { IdentityType = IdentityType.Login, FirstParam = login, SecondParam = "wrong" }).IsAuthenticated);
            string token = ProjectCustomerTokenOpen.Execute(1, idCustomer);
            // A token presented with a login other than its customer's fails. It is still usable
            // afterwards, as the next fetch shows.
            Assert.False(fetcher.Fetch(ByToken(token, NewLogin())).IsAuthenticated);
            IdentityData byToken = fetcher.Fetch(ByToken(token, login));
            Assert.Equal((true, idCustomer), (byToken.IsAuthenticated, byToken.IDUser));
            // The successful fetch used the token up, so the same request now fails.
            Assert.False(fetcher.Fetch(ByToken(token, login)).IsAuthenticated);
        }

        [Theory]
        [InlineData("")]
        [InlineData("a-login-longer-than-fifty-characters-is-refused-by-the-rule")]
        public void LoginMissingOrTooLongIsNotSaved(string login)
        {
            // 424242 is a customer ID used only here, and the save fails before any row is
            // written.
            ProjectCustomerAuthenticationCollection logins = ProjectCustomerAuthenticationCollection.New(1, 424242);
            logins.AddNew(login, "secret");

            // Both an empty login and a login of 59 characters are refused, and the message names
            // the login field through its resource text.
            Assert.Contains(Resources.ProjectCustomerAuthentication_Login, Assert.Throws<AvalancheException>(() => logins.Save()).Message);
        }
    }
}
