/*
 * Edits a company contact together with its child data: network addresses, phones, texts,
 * identifiers, bank accounts, settings, history, a hierarchy of company records and an ARES
 * lookup. Create and Fetch load the addresses, phones and an empty ARES object up front, while
 * most other children are loaded by their property getters on first read. Update saves the base
 * record first, then copies IDContact into each child collection and saves it, skipping lazily
 * loaded children that were never read. Factory methods build the object directly when already on
 * the server and otherwise go through DataPortal, whose overrides wrap saving and deletion in a
 * transaction scope.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable]
    public class ContactCompanyEdit : ContactCompany
    {
        #region fieldprops

        /// <summary>
        /// Loaded only by Create and Fetch; unlike the children below, its getter never loads it on
        /// demand, and Update saves it unconditionally.
        /// </summary>
        protected static IPropertyInfo<ContactAddressNetCollection> ContactAddressNetCollectionProperty = RegisterProperty<ContactAddressNetCollection>(p => ((ContactCompanyEdit)p).ContactAddressNetCollection);
        public ContactAddressNetCollection ContactAddressNetCollection => ReadProperty(ContactAddressNetCollectionProperty);


        /// <summary>
        /// Same pattern as the addresses: loaded up front by Create and Fetch and always saved by
        /// Update.
        /// </summary>
        protected static IPropertyInfo<ContactPhoneCollection> ContactPhoneCollectionProperty = RegisterProperty<ContactPhoneCollection>(p => ((ContactCompanyEdit)p).ContactPhoneCollection);
        public ContactPhoneCollection ContactPhoneCollection => ReadProperty(ContactPhoneCollectionProperty);


        protected static IPropertyInfo<ContactCompanyHierarchy> ContactCompanyHierarchyProperty = RegisterProperty<ContactCompanyHierarchy>(p => ((ContactCompanyEdit)p).ContactCompanyHierarchy);
        /// <summary>
        /// Loaded with a blocking Get on first read when the field manager reports no field for it;
        /// EnsureContactCompanyHierarchy is the asynchronous path, and Update replaces the list
        /// with a fresh fetch after each save.
        /// </summary>
        public ContactCompanyHierarchy ContactCompanyHierarchy
        {
            get
            {
                if (!FieldManager.FieldExists(ContactCompanyHierarchyProperty))
                    LoadProperty(ContactCompanyHierarchyProperty, VELVITO.Library.Core.ContactCompanyHierarchy.Get(this.IDContact));
                return ReadProperty(ContactCompanyHierarchyProperty);
            }
        }

        /// <summary>
        /// Create and Fetch set this to an empty lookup object for the current country; FindARES or
        /// FindARESAsync later replace it with the lookup result.
        /// </summary>
        protected static IPropertyInfo<ContactCompanyARES> ContactCompanyARESProperty = RegisterProperty<ContactCompanyARES>(p => ((ContactCompanyEdit)p).ContactCompanyARES, new PropertyMetadata.TrackStatus(false, false, true));
        public ContactCompanyARES ContactCompanyARES => ReadProperty(ContactCompanyARESProperty);


        protected static IPropertyInfo<ContactTextCollection> ContactTextCollectionProperty = RegisterProperty<ContactTextCollection>(p => ((ContactCompanyEdit)p).ContactTextCollection);
        /// <summary>
        /// Fetched on first read only; Update saves it only when the field holds a value, so a
        /// contact whose texts were never opened does not load them just to save.
        /// </summary>
        public ContactTextCollection ContactTextCollection
        {
            get
            {
                if (!FieldManager.FieldExists(ContactTextCollectionProperty))
                    LoadProperty(ContactTextCollectionProperty, VELVITO.Library.Core.ContactTextCollection.Get(IDContact));
                return ReadProperty(ContactTextCollectionProperty);
            }
        }

        protected static IPropertyInfo<ContactIdentCollection> ContactIdentCollectionProperty = RegisterProperty<ContactIdentCollection>(p => ((ContactCompanyEdit)p).ContactIdentCollection);
        /// <summary>
        /// Keyed by both IDContact and IDObjectType; unlike texts and bank accounts, Create fetches
        /// it straight away even for a new record.
        /// </summary>
        public ContactIdentCollection ContactIdentCollection
        {
            get
            {
                if (!FieldManager.FieldExists(ContactIdentCollectionProperty))
                    LoadProperty(ContactIdentCollectionProperty, VELVITO.Library.Core.ContactIdentCollection.Get(IDContact, IDObjectType));
                return ReadProperty(ContactIdentCollectionProperty);
            }
        }

        protected static IPropertyInfo<ObjectHistory> ObjectHistoryProperty = RegisterProperty<ObjectHistory>(p => ((ContactCompanyEdit)p).ObjectHistory);
        public ObjectHistory ObjectHistory
        {
            get
            {
                if (!FieldManager.FieldExists(ObjectHistoryProperty))
                {
                    // A new contact has no stored history yet, so an empty history object is
                    // loaded instead of a fetch.
                    if (!IsNew)
                        LoadProperty(ObjectHistoryProperty, VELVITO.Library.Core.ObjectHistory.Get(this.IDContact));
                    else
                        LoadProperty(ObjectHistoryProperty, VELVITO.Library.Core.ObjectHistory.Empty());
                }
                return ReadProperty(ObjectHistoryProperty);
            }
        }

        protected static IPropertyInfo<ObjectSettingCollection> ObjectSettingCollectionProperty = RegisterProperty<ObjectSettingCollection>(p => ((ContactCompanyEdit)p).ObjectSettingCollection);
        public ObjectSettingCollection ObjectSettingCollection
        {
            get
            {
                // Checks FieldHasValue rather than FieldExists and reads the id directly from
                // Contact.IDContactProperty; a new contact gets an empty collection instead of a
                // fetch.
                if (!FieldManager.FieldHasValue(ObjectSettingCollectionProperty))
                {
                    if (!IsNew)
                        LoadProperty(ObjectSettingCollectionProperty, VELVITO.Library.Core.ObjectSettingCollection.Get(ReadProperty(Contact.IDContactProperty), false));
                    else
                        LoadProperty(ObjectSettingCollectionProperty, VELVITO.Library.Core.ObjectSettingCollection.Empty());
                }
                return ReadProperty(ObjectSettingCollectionProperty);
            }
        }

        protected static IPropertyInfo<VELVITO.Library.Contact.ContactBankAccountCollection> ContactBankAccountCollectionProperty = RegisterProperty<VELVITO.Library.Contact.ContactBankAccountCollection>(p => ((ContactCompanyEdit)p).ContactBankAccountCollection);
        public VELVITO.Library.Contact.ContactBankAccountCollection ContactBankAccountCollection
        {
            get
            {
                // Loaded on first read; for a new contact Create has already stored an empty
                // collection here, so no fetch happens.
                if (!FieldManager.FieldExists(ContactBankAccountCollectionProperty))
                    LoadProperty(ContactBankAccountCollectionProperty, VELVITO.Library.Contact.ContactBankAccountCollection.Get(this.IDContact));
                return ReadProperty(ContactBankAccountCollectionProperty);
            }
        }

        public string ARESDataTemplateName
        {
            // Falls back to the fixed template name "ARESTemplate" when no lookup object is
            // loaded, for example on an instance built outside Create or Fetch.
            get { return ContactCompanyARES == null ? "ARESTemplate" : ContactCompanyARES.DataTemplateName; }
        }

        #endregion


        /// <summary>
        /// Returns the stored hierarchy when the field already has a value; otherwise awaits
        /// GetAsync, stores the result and returns it, so later reads through the property do not
        /// block.
        /// </summary>
        public async Task<ContactCompanyHierarchy> EnsureContactCompanyHierarchy()
        {
            if (FieldManager.FieldHasValue(ContactCompanyHierarchyProperty)) return ReadProperty(ContactCompanyHierarchyProperty);
            LoadProperty(ContactCompanyHierarchyProperty, await VELVITO.Library.Core.ContactCompanyHierarchy.GetAsync(this.IDContact));
            return ReadProperty(ContactCompanyHierarchyProperty);
        }

        public bool FindARES()
        {
            // Replaces the current lookup object with a new one; values are compared only when the
            // lookup succeeded, and OnPropertyChanged is raised in every case so listeners see the
            // replaced object even after a failed lookup.
            LoadProperty(ContactCompanyARESProperty, VELVITO.Library.Core.ContactCompanyARES.FindARES(this));
            if (ContactCompanyARES.SuccesfullyLoaded)
                ContactCompanyARES.CompareARESValues();
            OnPropertyChanged(ContactCompanyARESProperty.Name);
            return ContactCompanyARES.SuccesfullyLoaded;
        }

        public async Task<bool> FindARESAsync()
        {
            // Loads the hierarchy asynchronously before the lookup; the synchronous FindARES has
            // no such step, so any hierarchy read there goes through the blocking getter.
            await EnsureContactCompanyHierarchy();
            LoadProperty(ContactCompanyARESProperty, await VELVITO.Library.Core.ContactCompanyARES.FindARESAsync(this));
            if (ContactCompanyARES.SuccesfullyLoaded)
                ContactCompanyARES.CompareARESValues();
            OnPropertyChanged(ContactCompanyARESProperty.Name);
            return ContactCompanyARES.SuccesfullyLoaded;
        }

        public bool CanFindARES()
        {
            // False when no lookup object is loaded; otherwise the lookup object decides.
            return ContactCompanyARES != null && ContactCompanyARES.CanFindARES();
        }


        public void OverwriteByARES(bool saveToHistory)
        {
            ContactCompanyARES.OverwriteByARES(saveToHistory);
        }

        public Task OverwriteByARESAsync(bool saveToHistory)
        {
            return ContactCompanyARES.OverwriteByARESAsync(saveToHistory);
        }

        public bool CanOverwriteByARES()
        {
            // Same null guard as CanFindARES; OverwriteByARES and its async form dereference
            // ContactCompanyARES directly, so callers check this first.
            return ContactCompanyARES != null && ContactCompanyARES.CanOverwriteByARES();
        }

        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            base.OnChildChanged(e);
            // Reading ContactCompanyHierarchy here loads it if absent. When a company record
            // changes and the hierarchy has unsaved changes, the first record still marked new
            // supplies the current data, which is copied onto this object; SaveToHistory is set to
            // true, and Update clears it after saving.
            if (e.ChildObject is ContactCompany && ContactCompanyHierarchy.IsDirty)
            {
                var ccMain = ContactCompanyHierarchy.FirstOrDefault(cc => cc.IsNew);
                if (ccMain != null)
                {
                    this.Name = ccMain.Name;
                    this.AltName = ccMain.AltName;
                    this.NumID = ccMain.NumID;
                    this.NumTax = ccMain.NumTax;
                    this.NumReg = ccMain.NumReg;
                    this.Street = ccMain.Street;
                    this.HouseNum = ccMain.HouseNum;
                    this.City = ccMain.City;
                    this.District = ccMain.District;
                    this.Zip = ccMain.Zip;
                    this.IDCountry = ccMain.IDCountry;
                    this.IDLegalForm = ccMain.IDLegalForm;
                    this.Note = ccMain.Note;
                    this.LineOfBusiness = ccMain.LineOfBusiness;
                    this.SaveToHistory = true;
                }
            }
        }

        #region static methods

        /// <summary>
        /// On the server the object is created in place; elsewhere the request goes through
        /// DataPortal.Create.
        /// </summary>
        public static ContactCompanyEdit New()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var companyEdit = new ContactCompanyEdit();
                companyEdit.Create();
                return companyEdit;
            }
            else
                return DataPortal.Create<ContactCompanyEdit>();
        }

        /// <summary>
        /// Passes the country in a CreateCriteria; on the server it calls the base Create overload
        /// that takes criteria, not the parameterless override below.
        /// </summary>
        public static ContactCompanyEdit New(int idCountry)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var companyEdit = new ContactCompanyEdit();
                companyEdit.Create(new CreateCriteria(idCountry));
                return companyEdit;
            }
            else
                return DataPortal.Create<ContactCompanyEdit>(new CreateCriteria(idCountry));
        }

        public static ContactCompanyEdit Get(int idContact)
        {
            return Get(new FetchCriteria(idContact));
        }

        /// <summary>
        /// Shared by the public Get; same server-or-portal split as New.
        /// </summary>
        private static ContactCompanyEdit Get(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var companyEdit = new ContactCompanyEdit();
                companyEdit.Fetch(criteria);
                return companyEdit;
            }
            else
                return DataPortal.Fetch<ContactCompanyEdit>(criteria);
        }


        /// <summary>
        /// Uses FetchCriteria, like the synchronous Get.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactCompanyEdit>> completed, int idContact)
        {
            DataPortal.BeginFetch(new FetchCriteria(idContact), completed);
        }

        #endregion

        #region contructors

        /// <summary>
        /// Protected so that instances come from the factory methods or the data portal.
        /// </summary>
        protected ContactCompanyEdit() : base()
        { }

        /// <summary>
        /// Used when the object is deserialized.
        /// </summary>
        protected ContactCompanyEdit(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region datamapping

        /// <summary>
        /// base.Create runs first so IDContact, IDCountry and IDObjectType are set before the
        /// children are built from them. Addresses, phones and bank accounts start as new empty
        /// collections, and the ARES object starts empty for the contact's country, while
        /// identifiers are fetched.
        /// </summary>
        protected override void Create()
        {
            base.Create();
            LoadProperty(ContactAddressNetCollectionProperty, VELVITO.Library.Core.ContactAddressNetCollection.New(this.IDContact));
            LoadProperty(ContactPhoneCollectionProperty, VELVITO.Library.Core.ContactPhoneCollection.New(this.IDContact));
            LoadProperty(ContactCompanyARESProperty, VELVITO.Library.Core.ContactCompanyARES.Empty(this.IDCountry));
            LoadProperty(ContactIdentCollectionProperty, VELVITO.Library.Core.ContactIdentCollection.Get(this.IDContact, this.IDObjectType));
            LoadProperty(ContactBankAccountCollectionProperty, VELVITO.Library.Contact.ContactBankAccountCollection.New(this.IDContact));
        }

        /// <summary>
        /// Only addresses, phones and the empty ARES object are loaded here; texts, identifiers,
        /// bank accounts, settings, history and the hierarchy wait for their getters. MarkOld runs
        /// last so the loaded object is not treated as new.
        /// </summary>
        protected override void Fetch(FetchCriteria criteria)
        {
            base.Fetch(criteria);
            LoadProperty(ContactAddressNetCollectionProperty, VELVITO.Library.Core.ContactAddressNetCollection.Get(this.IDContact));
            LoadProperty(ContactPhoneCollectionProperty, VELVITO.Library.Core.ContactPhoneCollection.Get(this.IDContact));
            LoadProperty(ContactCompanyARESProperty, VELVITO.Library.Core.ContactCompanyARES.Empty(this.IDCountry));
            MarkOld();
        }

        public override void Update()
        {

            // Returns without writing anything when IsDirty is false.
            if (!IsDirty)
                return;

            base.Update();

            // Each child receives IDContact after base.Update has run, so it is saved against the
            // id the base record holds at that point; addresses and phones are always saved
            // because Create and Fetch always load them.
            ContactAddressNetCollection.IDContact = IDContact;
            ContactAddressNetCollection.Update();

            ContactPhoneCollection.IDContact = IDContact;
            ContactPhoneCollection.Update();

            // Lazily loaded children are saved only when their field holds a value, which also
            // keeps the getter from fetching them just to save them.
            if (FieldManager.FieldHasValue(ContactTextCollectionProperty))
            {
                ContactTextCollection.IDContact = IDContact;
                ContactTextCollection.Update();
            }

            if (FieldManager.FieldHasValue(ContactIdentCollectionProperty))
            {
                ContactIdentCollection.IDContact = IDContact;
                ContactIdentCollection.Update();
            }

            if (FieldManager.FieldHasValue(ObjectSettingCollectionProperty))
            {
                ObjectSettingCollection.IDObject = ReadProperty(Contact.IDContactProperty);
                ObjectSettingCollection.Update();
            }


            if (FieldManager.FieldHasValue(ContactBankAccountCollectionProperty))
            {
                ContactBankAccountCollection.IDContact = ReadProperty(Core.Contact.IDContactProperty);
                ContactBankAccountCollection.Update();
            }

            // The hierarchy is fetched again after the save so that it reflects the stored records
            // rather than pending edits.
            LoadProperty(ContactCompanyHierarchyProperty, VELVITO.Library.Core.ContactCompanyHierarchy.Get(IDContact));

            // SaveToHistory, which OnChildChanged sets, is cleared and the object is marked old,
            // so a repeated Update with no new edits stops at the IsDirty check.
            SaveToHistory = false;
            MarkOld();
        }


        /// <summary>
        /// Deletes only an object that is dirty and already stored; afterwards MarkNew flags the
        /// instance as unsaved.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!this.IsDirty) return;
            if (IsNew) return;
            base.DeleteSelf();
            MarkNew();
        }


        #region dataportal

        /// <summary>
        /// The criteria argument is not read; the parameterless Create runs.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }
        /// <summary>
        /// Update runs inside a transaction scope, and Complete is reached only when Update returns
        /// without throwing; DataPortalDeleteSelf below follows the same shape for DeleteSelf.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (ITransactionScope ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ctx.Complete();
            }
        }
        protected override void DataPortalDeleteSelf()
        {
            using (ITransactionScope ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                ctx.Complete();
            }
        }
        #endregion

        #endregion
    }
}
