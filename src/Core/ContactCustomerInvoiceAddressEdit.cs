/*
 * Holds a customer's invoice address as a contact: the company name, three identification numbers
 * and a child postal-address object. On the server, New and Get build the object directly;
 * elsewhere they go through DataPortal, which calls back into DataPortalCreate or DataPortalFetch.
 * FillData copies an incoming data object into the properties and the address, then re-runs
 * validation. Update saves the contact through a stored procedure, reads back its Version, then
 * saves the address under the contact's IDContact, so the contact must be written before the
 * address.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using VECTON.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    [RunLocal]
    public sealed class ContactCustomerInvoiceAddressEdit : Contact
    {
        /// <summary>
        /// Selected is registered with Fetch, Insert, Update and TrackStatus metadata all set to
        /// false, unlike the other properties here, which use plain registration.
        /// </summary>
        private static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => ((ContactCustomerInvoiceAddressEdit)p).Selected, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        private static readonly IPropertyInfo<string> CompanyNameProperty = RegisterProperty<string>(p => ((ContactCustomerInvoiceAddressEdit)p).CompanyName, Resources.ContactCompany_Name);
        private static readonly IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => ((ContactCustomerInvoiceAddressEdit)p).NumID, Resources.ContactCompany_NumID);
        private static readonly IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => ((ContactCustomerInvoiceAddressEdit)p).NumTax, Resources.ContactCompany_NumTax);
        private static readonly IPropertyInfo<string> NumVATSKProperty = RegisterProperty<string>(p => ((ContactCustomerInvoiceAddressEdit)p).NumVATSK, Resources.ContactCompany_NumVATSK);
        private static readonly IPropertyInfo<ContactAddressPost> ContactAddressPostProperty = RegisterProperty<ContactAddressPost>(p => ((ContactCustomerInvoiceAddressEdit)p).ContactAddressPost);

        public bool Selected
        {
            get => ReadProperty(SelectedProperty);
            set => SetProperty(SelectedProperty, value);
        }

        public string CompanyName
        {
            get => ReadProperty(CompanyNameProperty);
            set 
            { 
                // Each assignment also writes the inherited Name property, so the contact's Name
                // always follows the company name set through this setter.
                SetProperty(CompanyNameProperty, value); 
                SetProperty(NameProperty, value); 
            }
        }

        public string NumID
        {
            get => ReadProperty(NumIDProperty);
            set => SetProperty(NumIDProperty, value);
        }

        public string NumTax
        {
            get => ReadProperty(NumTaxProperty);
            set => SetProperty(NumTaxProperty, value);
        }

        public string NumVATSK
        {
            get => ReadProperty(NumVATSKProperty);
            set => SetProperty(NumVATSKProperty, value);
        }

        public ContactAddressPost ContactAddressPost => ReadProperty(ContactAddressPostProperty);

        public void FillData(ContactCustomerInvoiceAddressData data)
        {
            // Resolves the country code to an ID from the "CountryX" dial, looked up by its Code
            // field; a missing Address or an empty code gives Int32.MinValue instead. The
            // null-conditional lets this run before the Address null check below.
            int CountryID = string.IsNullOrEmpty(data.Address?.CountryCode) ? Int32.MinValue : ToolSupport.GetDial("CountryX")
                .GetEntry("Code", data.Address.CountryCode).ID;

            // An empty or null incoming name keeps the current CompanyName, while the number
            // fields below are overwritten with an empty string when null.
            CompanyName = string.IsNullOrEmpty(data.CompanyName) ? CompanyName : data.CompanyName;
            NumID = data.NumID ?? string.Empty;
            NumTax = data.NumTax ?? string.Empty;
            NumVATSK = data.NumVATSK ?? string.Empty;
            if (data.Address != null)
            {
                // Validation on the address is suppressed while its four fields are assigned, then
                // re-enabled before an explicit CheckRules, so the address rules are evaluated
                // once against the complete set of new values.
                ContactAddressPost.SuppressValidation(true);
                ContactAddressPost.Street = data.Address.Street ?? string.Empty;
                ContactAddressPost.City = data.Address.City ?? string.Empty;
                ContactAddressPost.ZIP = data.Address.ZIP ?? string.Empty;
                ContactAddressPost.IDCountry = CountryID;
                ContactAddressPost.SuppressValidation(false);
                ContactAddressPost.CheckRules();
            }
            // Runs even when Address is null, so the company-name and length rules always reflect
            // the newly copied values.
            CheckRules();
        }

        /// <summary>
        /// Keeps the base contact rules and adds these: CompanyName is required and limited to 255
        /// characters, and each of the three numbers to 50 characters.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            ValidationRules.AddRule(ValueRequired<string>, new RuleArgs(CompanyNameProperty));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(CompanyNameProperty, 255));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumIDProperty, 50));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumTaxProperty, 50));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumVATSKProperty, 50));
        }

        /// <summary>
        /// On the server the object is built and initialised in place; elsewhere DataPortal.Create
        /// produces it, arriving at the same Create through DataPortalCreate.
        /// </summary>
        public static ContactCustomerInvoiceAddressEdit New()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var contactCustomerInvoiceAddressEdit = new ContactCustomerInvoiceAddressEdit();
                contactCustomerInvoiceAddressEdit.Create();
                return contactCustomerInvoiceAddressEdit;
            }
            return DataPortal.Create<ContactCustomerInvoiceAddressEdit>();
        }

        public static ContactCustomerInvoiceAddressEdit Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }

        /// <summary>
        /// Same split as New: a direct Fetch on the server, otherwise DataPortal.Fetch, which
        /// reaches Fetch through DataPortalFetch.
        /// </summary>
        private static ContactCustomerInvoiceAddressEdit Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var contactCustomerInvoiceAddressEdit = new ContactCustomerInvoiceAddressEdit();
                contactCustomerInvoiceAddressEdit.Fetch(criteria);
                return contactCustomerInvoiceAddressEdit;
            }
            return DataPortal.Fetch<ContactCustomerInvoiceAddressEdit>(criteria);
        }

        private ContactCustomerInvoiceAddressEdit() { }

        private ContactCustomerInvoiceAddressEdit(SerializationInfo info, StreamingContext context) 
            : base(info,context) { }

        private void Create()
        {
            // Pre-decrements the shared counter, so each new object takes the next lower value; if
            // the counter is at -3, this object gets -4 and the counter stays at -4.
            LoadProperty(IDContactProperty, --_lastNewIDContact);
            LoadProperty(IDObjectTypeProperty, 1102);
            LoadProperty(IDStateProperty, (int)ContactStates.Registered);
            // Starts with a fresh address child, so ContactAddressPost is not null on a new
            // object.
            LoadProperty(ContactAddressPostProperty, ContactAddressPost.New());
            CheckRules();
        }

        private void Fetch(Criteria criteria)
        {
            // The address can only be loaded after this call, because it is fetched by the
            // IDContact that the stored procedure has just filled in; MarkOld then flags the
            // result as existing and unchanged.
            Fetch("pContactCustomerInvoiceAddress_S", criteria);
            LoadProperty(ContactAddressPostProperty, ContactAddressPost.Get(IDContact));
            MarkOld();
        }

        /// <summary>
        /// Returns without any database call when IsDirty is false.
        /// </summary>
        public override void Update()
        {
            if (!IsDirty) return;

            // The Version entry is declared with a type so the procedure can return a new value
            // through it; it is copied back into VersionProperty after the call.
            var map = new DataMap
            {
                {"IDUser", ApplicationContext.User.Identity.IDUser},
                {("Version", typeof (int)), Version}
            };

            Update("pContactCustomerInvoiceAddress_IU", map);

            LoadProperty(VersionProperty, (int)map["Version"]);

            // The address is given the contact's current IDContact before saving, so it is stored
            // against this contact.
            ContactAddressPost.IDContact = IDContact;
            ContactAddressPost.Update();

            MarkOld();
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Wraps Update in a transaction scope so the contact and address writes commit
            // together; Complete is reached only if Update does not throw.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        protected override void DataPortalDeleteSelf()
        {
            // The inherited DeleteSelf also runs inside a transaction scope that completes only
            // when it returns normally.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                scope.Complete();
            }
        }
    }
}
