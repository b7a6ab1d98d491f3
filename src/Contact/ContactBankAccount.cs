/*
 * Holds one bank account of a contact as an editable business object: New gives a blank record
 * tied to a parent contact ID with a temporary negative key, Get wraps a row already read from
 * storage, and Update and DeleteSelf write changes through stored procedures. Each property is
 * backed by a static registered property info and accessed through ReadProperty, SetProperty or
 * LoadProperty. Validation requires the contact, account number, bank name and currency, and
 * checks the account number and IBAN against regular expressions that let null values pass. Update
 * and DeleteSelf are internal; ContactBankAccountCollection.Update calls DeleteSelf on removed
 * items first and then Update on the remaining ones.
 */
using System;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Properties;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Bankovní účet kontaktu
    /// </summary>
	[Serializable]
    public sealed class ContactBankAccount : BusinessBase<ContactBankAccount>
    {
		#region Constructors

        #region Factory methods

        /// <summary>
        /// Vytvoření nového záznamu
        /// </summary>
        internal static ContactBankAccount New(int idParent)
		{
			// Create runs before the object is returned, so the caller always gets an instance
			// that already has its temporary key, its parent ID and evaluated rules.
			var newObject = new ContactBankAccount();
            newObject.Create(new Criteria(idParent));
            return newObject;
		}

        /// <summary>
        /// Načtení existujícího záznamu
        /// </summary>
        internal static ContactBankAccount Get(DataMap map)
		{
			// No Create call here: the row supplies the key and parent ID, and Fetch marks the
			// object as already stored.
			return new ContactBankAccount(map);
		}

        #endregion

        #region Constructors

		private ContactBankAccount(DataMap map)
		{
			Fetch(map);
		}

        /// <summary>
        /// Used only by New, which must call Create afterwards, because a bare instance has neither
        /// key nor parent ID.
        /// </summary>
        private ContactBankAccount() { }

		#endregion

        #region Serialization

		/// <summary>
		/// Serialization constructor; all property values are restored by the base class.
		/// </summary>
		private ContactBankAccount(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

        #endregion

        #endregion
        #region Business methods

		#region Properties

        /// <summary>
        /// ID bankovního účtu
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactBankAccountProperty = RegisterProperty<int>(p => p.IDContactBankAccount,
            new PropertyMetadata.Key());
        /// <summary>
        /// Has no public setter: the value comes either from Create as a negative temporary number
        /// or from the stored row in Fetch, and it is registered with key metadata.
        /// </summary>
        public int IDContactBankAccount { get { return ReadProperty(IDContactBankAccountProperty); } }

        /// <summary>
        /// ID kontaktu
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);	
        public int IDContact
		{
            get { return ReadProperty(IDContactProperty); }
            // The internal setter lets ContactBankAccountCollection.IDContact push a changed
            // parent ID down to every item it holds.
            internal set { SetProperty(IDContactProperty, value); }
		}

        /// <summary>
        /// ID měny, ve které je veden účet
        /// </summary>
        private static readonly IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, BRATEREX.Library.Properties.Resources.ContactBankAccount_IDCurrency);
        /// <summary>
        /// The second RegisterProperty argument is a resource entry of the library; IDCurrency is
        /// also used by FullDescription to look up the currency code.
        /// </summary>
        public int IDCurrency
        {
            get { return ReadProperty(IDCurrencyProperty); }
            set { SetProperty(IDCurrencyProperty, value); }
        }

        /// <summary>
        /// Bankovní účet
        /// </summary>
        private static readonly IPropertyInfo<string> BankAccountProperty = RegisterProperty<string>(p => p.BankAccount, BRATEREX.Library.Properties.Resources.ContactBankAccount_BankAccount);
        /// <summary>
        /// Required, and checked against a pattern of an optional prefix of up to four digits and a
        /// dash, up to ten digits, a slash and four digits; for example 19-2000145399/0800 fits.
        /// </summary>
        public string BankAccount
        {
            get { return ReadProperty(BankAccountProperty); }
            set { SetProperty(BankAccountProperty, value); }
        }

        /// <summary>
        /// IBAN
        /// </summary>
        private static readonly IPropertyInfo<string> IBANProperty = RegisterProperty<string>(p => p.IBAN, BRATEREX.Library.Properties.Resources.ContactBankAccount_IBAN);
        /// <summary>
        /// Optional; when set, it must match two capital letters followed by 3 to 32 digits, such
        /// as CZ12345.
        /// </summary>
        public string IBAN
        {
            get { return ReadProperty(IBANProperty); }
            set { SetProperty(IBANProperty, value); }
        }

        /// <summary>
        /// SWIFT kód
        /// </summary>
        private static readonly IPropertyInfo<string> BICProperty = RegisterProperty<string>(p => p.BIC, BRATEREX.Library.Properties.Resources.ContactBankAccount_BIC);
        public string BIC
        {
            get { return ReadProperty(BICProperty); }
            set { SetProperty(BICProperty, value); }
        }

        /// <summary>
        /// Název banky
        /// </summary>
        private static readonly IPropertyInfo<string> BankNameProperty = RegisterProperty<string>(p => p.BankName, BRATEREX.Library.Properties.Resources.ContactBankAccount_BankName);
        public string BankName
        {
            get { return ReadProperty(BankNameProperty); }
            set { SetProperty(BankNameProperty, value); }
        }

        /// <summary>
        /// Adresa pobočky - ulice
        /// </summary>
        private static readonly IPropertyInfo<string> BankStreetProperty = RegisterProperty<string>(p => p.BankStreet, BRATEREX.Library.Properties.Resources.ContactBankAccount_BankStreet);
        public string BankStreet
        {
            get { return ReadProperty(BankStreetProperty); }
            set { SetProperty(BankStreetProperty, value); }
        }

        /// <summary>
        /// Adresa pobočky - město
        /// </summary>
        private static readonly IPropertyInfo<string> BankCityProperty = RegisterProperty<string>(p => p.BankCity, BRATEREX.Library.Properties.Resources.ContactBankAccount_BankCity);
        public string BankCity
        {
            get { return ReadProperty(BankCityProperty); }
            set { SetProperty(BankCityProperty, value); }
        }

        /// <summary>
        /// Adresa pobočky - PSČ
        /// </summary>
        private static readonly IPropertyInfo<string> BankZIPProperty = RegisterProperty<string>(p => p.BankZIP, BRATEREX.Library.Properties.Resources.ContactBankAccount_BankZIP);
        public string BankZIP
        {
            get { return ReadProperty(BankZIPProperty); }
            set { SetProperty(BankZIPProperty, value); }
        }

        /// <summary>
        /// Adresa pobočky - stát
        /// </summary>
        private static readonly IPropertyInfo<int> BankIDCountryProperty = RegisterProperty<int>(p => p.BankIDCountry, BRATEREX.Library.Properties.Resources.ContactBankAccount_BankIDCountry);
        public int BankIDCountry
        {
            get { return ReadProperty(BankIDCountryProperty); }
            set { SetProperty(BankIDCountryProperty, value); }
        }

		#endregion

        #region Properties

        /// <summary>
        /// Shared by all instances: each Create decrements it before use, so new accounts get -1,
        /// -2, -3 and so on, keys that differ from one another within the process until they are
        /// saved.
        /// </summary>
        [NonSerialized]
        private static int _lastNewIDContactBankAccount = 0;

        /// <summary>
        /// Kompletní popis platebních informací
        /// </summary>
        public string FullDescription
        {
            get
            {
                // Finds the entry whose ID equals IDCurrency in the Currency dial and takes its
                // Code.
                var isoName = ToolSupport.GetDial("Currency").GetEntry("ID", IDCurrency).Code;
                // Joins account number, bank name and currency code with " | "; account 123/0100,
                // bank name Bank and code CZK give "123/0100 | Bank | CZK".
                return String.Format(BankAccount + " | " + BankName + " | " + isoName);
            }
        }
        
        #endregion

        #endregion
        #region Validation Rules

        /// <summary>
        /// Přidá pravidla pro validaci objektu (udržování konzistence). 
        /// </summary>
        protected override void AddBusinessRules()
        {
			//Povinné - IDContact
            ValidationRules.AddRule(
                CommonRules.ValueRequired,
                new RuleArgs(IDContactProperty));

			//Povinné - BankAccount
            ValidationRules.AddRule(
                CommonRules.ValueRequired,
                new RuleArgs(BankAccountProperty));

            //Povinné - BankName
            ValidationRules.AddRule(
                CommonRules.ValueRequired, 
                new RuleArgs(BankNameProperty));

            //Povinné - IDCurrency
            ValidationRules.AddRule(
                CommonRules.ValueRequired, 
                new RuleArgs(IDCurrencyProperty));

            //Test na formát bankovního účtu
            ValidationRules.AddRule(
                CommonRules.RegExMatch,
                new CommonRules.RegExRuleArgs(BankAccountProperty, @"(?:[0-9]{0,4}-)?[0-9]{0,10}/[0-9]{4}",CommonRules.RegExRuleArgs.NullResultOptions.IsValid));

            //Test na formát IBAN
            ValidationRules.AddRule(
                CommonRules.RegExMatch,
                new CommonRules.RegExRuleArgs(IBANProperty, @"[A-Z]{2}[0-9]{3,32}", CommonRules.RegExRuleArgs.NullResultOptions.IsValid));
        }

		#endregion
        #region Data Access

        /// <summary>
        /// Zkopíruje hodnoty z DataMap map do objektu
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            // MarkOld follows the value copy so that the loaded values count as the stored state.
            MarkOld();
        }

        /// <summary>
        /// Nastaví hodnoty pro nově vytvořený objekt
        /// </summary>
        private void Create(Criteria criteria)
        {
            // The prefix decrement stores the already lowered counter, so the first new account
            // gets -1 and not 0.
            LoadProperty(IDContactBankAccountProperty, --_lastNewIDContactBankAccount);
            // LoadProperty sets the initial values; the parent ID comes from the criteria built in
            // New.
            LoadProperty(IDContactProperty, criteria.IDContact);
            // Rules are checked at once, so the validity of a new blank record is known before any
            // property is set.
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Uloží objekt do trvalého úložiště.
        /// </summary>
        internal void Update()
        {
            // Unchanged objects are skipped completely, including the MarkOld call below.
            if (!IsDirty)
                return;

            // Only changes to the object's own fields send its data to the stored procedure
            // pContactBankAccount_IU.
            if (IsSelfDirty)
				Update("pContactBankAccount_IU");

            // Resets the state after saving, so a repeated Update with no new changes returns at
            // once.
            MarkOld();
        }

        /// <summary>
        /// Odstraní informaci o bance z trvalého úložiště
        /// </summary>
        internal void DeleteSelf()
        {
            // A new object has no stored row, so only dirty objects that are already stored reach
            // the delete procedure.
            if (!IsDirty || IsNew)
                return;

            var persister = AvalancheX.Services.ServiceProvider.GetService<IPersister>();
            // The delete procedure receives only the key, under the name IDContactBankAccount.
            var dataMap = new DataMap(1)
			{
				{ "IDContactBankAccount", ReadProperty(IDContactBankAccountProperty) }
			};
			persister.Execute("pContactBankAccount_D",dataMap);


            // Once the row is gone the object is marked new, so a second DeleteSelf call returns
            // early.
            MarkNew();
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Kritéria pro metodu <see cref="ContactBankAccount.New(int)" />
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Carries only the parent contact ID from New to Create.
            /// </summary>
            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            public Criteria(int idContact)
            {
                IDContact = idContact;
            }
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        #endregion
    }
}
