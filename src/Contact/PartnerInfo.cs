/*
 * Represents a partner entry that shows summary fields, carries a selection flag, and loads the
 * full Contact behind it on demand. Instances come from Get, which fills them from a DataMap and
 * calls MarkOld, or from New, which sets only the contact ID, name and selection flag through a
 * Criteria and Create. The Contact getter starts an asynchronous load, while EnsureContactLoaded
 * awaits the same kind of load and raises a change for Contact. Both pick ContactCompany or
 * ContactPerson from IDObjectType, and the OnPropertyChanged override then flags the loaded
 * contact read-only.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Contact
{
    using Contact = VELVITO.Library.Core.Contact;

    [Serializable]
    public sealed class PartnerInfo : BusinessBase<PartnerInfo>
    {
        /// <summary>
        /// Every property except IsSelected is read-only from outside; IsSelected is written
        /// through SetProperty.
        /// </summary>
        public int IDContact => ReadProperty(IDContactProperty);
        public int IDPartner => ReadProperty(IDPartnerProperty);
        public int IDObjectType => ReadProperty(IDObjectTypeProperty);
        public int IDContactParent => ReadProperty(IDContactParentProperty);   
        public string IDIcon => ReadProperty(IDIconProperty);
        public string Name => ReadProperty(NameProperty);
        public string NameParent => ReadProperty(NameParentProperty);
        public string Street => ReadProperty(StreetProperty);
        public string City => ReadProperty(CityProperty);
        public string Zip => ReadProperty(ZipProperty);
        public string Phone => ReadProperty(PhoneProperty);
        public bool IsSelected
        {
            get => ReadProperty(IsSelectedProperty);
            set => SetProperty(IsSelectedProperty, value);
        }

        /// <summary>
        /// Lazy accessor: when ShouldLoadPropertyAsync reports that the field still needs loading,
        /// it starts LoadBasePropertyAsync with the loader that fits IDObjectType. It then returns
        /// whatever the field holds at that moment, because the getter does not wait for the load
        /// to finish.
        /// </summary>
        public Contact Contact
        {
            get
            {
                if (ShouldLoadPropertyAsync(ContactProperty))
                    switch (IDObjectType)
                    {
                        // Company and reseller types load as ContactCompany, person and user types
                        // as ContactPerson, and any other type throws NotImplementedException.
                        // EnsureContactLoaded repeats this mapping, so a new object type must be
                        // added in both places.
                        case (int)ObjectTypes.ContactCompany:
                        case (int)ObjectTypes.ContactReseller:
                            LoadBasePropertyAsync(ContactProperty, () => ContactCompany.GetAsync(IDContact));
                            break;

                        case (int)ObjectTypes.ContactPerson:
                        case (int)ObjectTypes.ContactUser:
                            LoadBasePropertyAsync(ContactProperty, () => ContactPerson.GetAsync(IDContact));
                            break;

                        default:
                            throw new System.NotImplementedException();
                    }
                return ReadProperty(ContactProperty);
            }
        }
        /// <summary>
        /// Awaitable form of the Contact getter: when the field still needs loading, it awaits the
        /// matching loader inside BusyBlock, stores the result and raises the change itself. If no
        /// load is needed, it returns the current value at once.
        /// </summary>
        public async Task<Contact> EnsureContactLoaded()
        {
            if (ShouldLoadPropertyAsync(ContactProperty))
                using (BusyBlock)
                {
                    Contact result = null;
                    switch (IDObjectType)
                    {
                        case (int)ObjectTypes.ContactCompany:
                        case (int)ObjectTypes.ContactReseller:
                            result = await ContactCompany.GetAsync(IDContact);
                            break;

                        case (int)ObjectTypes.ContactPerson:
                        case (int)ObjectTypes.ContactUser:
                            result = await ContactPerson.GetAsync(IDContact);
                            break;

                        default:
                            throw new System.NotImplementedException();
                    }
                    // The value is stored before the change is raised, so the OnPropertyChanged
                    // override finds the field filled and can set the contact read-only.
                    LoadProperty(ContactProperty, result);
                    OnPropertyChanged(ContactProperty);
                }
            return ReadProperty(ContactProperty);
        }
        /// <summary>
        /// After the base notification, a change named Contact with a value present sets that
        /// contact's IsReadOnly to true, so a loaded contact is always flagged read-only.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Contact) && FieldManager.FieldHasValue(ContactProperty))
                ReadProperty(ContactProperty).IsReadOnly = true;
        }

        #region Property registration
        /// <summary>
        /// The ID, icon and type fields carry Insert(false) and Update(false) metadata, unlike the
        /// name, address and phone fields below.
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactProperty = 
            RegisterProperty<int>(_ => _.IDContact, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<int> IDPartnerProperty =
            RegisterProperty<int>(_ => _.IDPartner,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<int> IDContactParentProperty =
            RegisterProperty<int>(_ => _.IDContactParent,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<string> IDIconProperty =
            RegisterProperty<string>(_ => _.IDIcon, Resources.Contact_IDObjectType,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<int> IDObjectTypeProperty =
            RegisterProperty<int>(_ => _.IDObjectType, Resources.Contact_IDObjectType,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<string> NameProperty =
            RegisterProperty<string>(_ => _.Name, Resources.Contact_Name);

        private static readonly IPropertyInfo<string> NameParentProperty =
            RegisterProperty<string>(_ => _.NameParent, Resources.ContactCompany_Name);

        private static readonly IPropertyInfo<string> StreetProperty =
            RegisterProperty<string>(_ => _.Street, Resources.Address_Street);

        private static readonly IPropertyInfo<string> CityProperty =
            RegisterProperty<string>(_ => _.City, Resources.Address_City);

        private static readonly IPropertyInfo<string> ZipProperty =
            RegisterProperty<string>(_ => _.Zip, Resources.Address_Zip);

        private static readonly IPropertyInfo<string> PhoneProperty =
            RegisterProperty<string>(_ => _.Phone, Resources.ContactInfo_Phone);

        /// <summary>
        /// IsSelected is the only property that also has Fetch(false); its value is set by Create
        /// or by the setter.
        /// </summary>
        private static readonly IPropertyInfo<bool> IsSelectedProperty =
            RegisterProperty<bool>(_ => _.IsSelected, Resources.ItemInfo_IsSelected,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Has no metadata; it is filled only by the load in the Contact getter or in
        /// EnsureContactLoaded.
        /// </summary>
        private static readonly IPropertyInfo<Contact> ContactProperty =
            RegisterProperty<Contact>(_ => _.Contact);
        #endregion

        #region Constructors
        private PartnerInfo()
        { /* require use of factory methods */ }

        private PartnerInfo(DataMap map)
        {
            Fetch(map);
        }

        /// <summary>
        /// Used when an instance is deserialized; the base constructor restores the state.
        /// </summary>
        private PartnerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion

        /// <summary>
        /// Holds the three values that New passes to Create. Setters are private, so the
        /// constructor fixes them.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDContactProperty =
                RegisterProperty<int>(_ => _.IDContact);
            public int IDContact
            {
                get => ReadProperty(IDContactProperty);
                private set => LoadProperty(IDContactProperty, value);
            }

            private static readonly IPropertyInfo<string> ContactNameProperty =
                RegisterProperty<string>(_ => _.ContactName);
            public string ContactName
            {
                get => ReadProperty(ContactNameProperty);
                private set => LoadProperty(ContactNameProperty, value);
            }

            private static readonly IPropertyInfo<bool> IsSelectedProperty =
                RegisterProperty<bool>(_ => _.IsSelected);
            public bool IsSelected
            {
                get => ReadProperty(IsSelectedProperty);
                private set => LoadProperty(IsSelectedProperty, value);
            }

            public Criteria(int idContact, string contactName, bool isSelected)
            {
                IDContact = idContact;
                ContactName = contactName;
                IsSelected = isSelected;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// Loads only the contact ID, name and selection flag and leaves every other property at
        /// its default, including IDObjectType, which the Contact loaders branch on. Unlike Fetch,
        /// it does not call MarkOld.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty(IDContactProperty, criteria.IDContact);
            LoadProperty(NameProperty, criteria.ContactName);
            LoadProperty(IsSelectedProperty, criteria.IsSelected);
        }

        #region Misc Factory Methods
        /// <summary>
        /// Builds the entry in process, with no data portal call.
        /// </summary>
        internal static PartnerInfo New(int idContact, string contactName, bool isSelected)
        {
            var result = new PartnerInfo();
            result.Create(new Criteria(idContact, contactName, isSelected));
            return result;
        }

        /// <summary>
        /// Each DataMap becomes one entry through the private constructor and Fetch.
        /// </summary>
        internal static PartnerInfo Get(DataMap map)
            => new PartnerInfo(map);
        #endregion

        #region Data Access
        /// <summary>
        /// MarkOld follows FetchValues, so an entry from Get is marked only once it holds the map's
        /// values.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
        #endregion
    }
}
