using System.Collections.Generic;
using System.Globalization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using VELVITO.Library.Components;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;
using VELVITO.Library.Main;

namespace VELVITO.Example
{
    /// <summary>
    /// The host's part, done once: configuration values, a signed-in user, the project's own service
    /// implementations and the reference data (code lists) in the stand-in database. Tests call the same Start().
    /// </summary>
    public static partial class Host
    {
        public const int IDUser = 1, IDOwner = 1, IDBranch = 1;
        private static readonly object _lock = new object();
        private static bool _started;

        public static MemoryDatabase Database => MemoryDatabase.Default;

        public static void Start()
        {
            lock (_lock)
            {
                if (_started) return;
                _started = true;

                var configuration = (ConfigurationManager)ApplicationContext.ConfigurationManager;
                configuration.Set("ProjectCode", "VELVITO");
                configuration.Set("ApplicationEnv", "TESTENV");
                ApplicationContext.User = new AvalanchePrincipal(new AvalancheIdentity(IDUser, IDOwner, IDBranch));
                // The user interface speaks Czech: the library takes its language code from the UI culture.
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("cs-CZ");

                ServiceProvider.Register<IDocBizService>(new DocBizService());
                ServiceProvider.Register<IContactLoader>(new ContactLoader());
                ServiceProvider.Register<IWebFileService>(new WebFileService());
                ServiceProvider.Register<IOwnerTreeHierarchyValidator>(OwnerTreeHierarchyValidator.Default);

                FillReferenceData(Database);
            }
        }

        /// <summary>
        /// Adds one row to a table of the stand-in database, unless the table already has a row with the same value
        /// in the first column given (so areas may name the same shared code-list entry); that row must then hold the
        /// same values, or the host refuses to start.
        /// </summary>
        internal static void Row(MemoryDatabase db, string table, params (string Column, object Value)[] values)
        {
            foreach (var existing in db.Rows(table))
            {
                if (!existing.TryGetValue(values[0].Column, out object key) || !Equals(key, values[0].Value)) continue;
                foreach (var (column, value) in values)
                {
                    if (!existing.TryGetValue(column, out object stored) || !Equals(stored, value))
                        throw new System.InvalidOperationException($"{table} {values[0].Column} {key}: {column} is both '{stored}' and '{value}'.");
                }
                return;
            }
            var row = new Dictionary<string, object>();
            foreach (var (column, value) in values) row[column] = value;
            db.Insert(table, row);
        }

        private static void FillReferenceData(MemoryDatabase db)
        {
            // Code lists shared by all areas: currencies and countries (the code compares 1 = CZK, 53 = CZ, 185 = SK).
            Row(db, "Dial", ("Code", "CurrencyX"), ("BOType", "VELVITO.Library.Core.CurrencyDial"));
            Row(db, "CurrencyX", ("ID", 1), ("Code", "CZK"), ("Name", "Czech koruna"), ("SG", "Kč"), ("IDState", 1));
            Row(db, "CurrencyX", ("ID", 2), ("Code", "EUR"), ("Name", "Euro"), ("SG", "€"), ("IDState", 1));
            Row(db, "Dial", ("Code", "CountryX"), ("BOType", "VELVITO.Library.Core.CountryDial"));
            Row(db, "CountryX", ("ID", 53), ("Code", "CZ"), ("Name", "Czech Republic"), ("EU", true), ("IDCurrency", 1), ("IDLanguage", 1), ("PhonePrefix", "+420"));
            Row(db, "CountryX", ("ID", 185), ("Code", "SK"), ("Name", "Slovakia"), ("EU", true), ("IDCurrency", 2), ("IDLanguage", 2), ("PhonePrefix", "+421"));

            // B2B task queue code lists. A method's Code is the full name of the .NET method that B2BTask.Process() runs;
            // Process() takes state 3 for "still processing". Method 5 and type 0 make the error report task.
            Row(db, "Dial", ("Code", "B2BMethodX"), ("BOType", "VELVITO.Library.B2B.B2BMethod"));
            Row(db, "B2BMethodX", ("ID", 1), ("Code", "VELVITO.Example.B2BMethods.Import"), ("Name", "Import an order"));
            Row(db, "B2BMethodX", ("ID", 2), ("Code", "VELVITO.Example.B2BMethods.Export"), ("Name", "Export an order"));
            Row(db, "B2BMethodX", ("ID", 5), ("Code", "ERROR"), ("Name", "Error report"));
            Row(db, "B2BTypeX", ("ID", 0), ("Code", "NONE"), ("Name", "None"));
            Row(db, "B2BTypeX", ("ID", 1), ("Code", "ORDER"), ("Name", "Order"));
            foreach (var (id, code) in new[] { (1, "CREATED"), (2, "DONE"), (3, "PROCESSING"), (4, "ERROR") })
                Row(db, "B2BTaskStateX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (1, "ORDERNO"), (2, "NOTE"), (3, "PREVIOUSVALUES"), (4, "XML"), (5, "ID") })
                Row(db, "B2BValueTypeX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "B2BPartnerIDTypeX", ("ID", 1), ("Code", "B2C.IDCONTACT"), ("Name", "B2C contact ID"));
            Row(db, "B2BPartnerIDTypeX", ("ID", 2), ("Code", "B2C.IDORDER"), ("Name", "B2C order ID"));

            // Password hash algorithms.
            Row(db, "Dial", ("Code", "HashAlgoX"), ("BOType", "VELVITO.Library.Common.HashAlgo"));
            Row(db, "HashAlgoX", ("ID", 10), ("Code", "PLAIN"), ("Name", "Plain text"));
            Row(db, "HashAlgoX", ("ID", 40), ("Code", "SHA256SALT"), ("Name", "SHA-256 with salt"));

            // Each area's reference data lives in a file of its own under Data/.
            FillTickets(db);
            FillOwners(db);
            FillCommunication(db);
            FillCustomers(db);
            FillCommon(db);
            FillContacts(db);
            FillPartners(db);
            FillDocuments(db);
            FillStores(db);
            FillItems(db);
            FillPayments(db);
            FillPrices(db);
            FillTaxes(db);
        }

        static partial void FillTickets(MemoryDatabase db);
        static partial void FillOwners(MemoryDatabase db);
        static partial void FillCommunication(MemoryDatabase db);
        static partial void FillCustomers(MemoryDatabase db);
        static partial void FillCommon(MemoryDatabase db);
        static partial void FillContacts(MemoryDatabase db);
        static partial void FillPartners(MemoryDatabase db);
        static partial void FillDocuments(MemoryDatabase db);
        static partial void FillStores(MemoryDatabase db);
        static partial void FillItems(MemoryDatabase db);
        static partial void FillPayments(MemoryDatabase db);
        static partial void FillPrices(MemoryDatabase db);
        static partial void FillTaxes(MemoryDatabase db);
    }
}
