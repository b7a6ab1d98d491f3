/*
 * Holds one person found by the partner selector search: contact and partner ids, name, birth date
 * and its parts, address, phone and email, two display flags and the partner position tree. A row
 * comes from one of two paths. Get wraps a data map: Fetch loads the values, loads the position
 * tree for the loaded IDContact, then marks the row old. New makes an empty new row and runs its
 * validation. ResultState is worked out from IsNew and IDPartner, and Icon and ExistingPartner
 * both build on that state.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Res = BRATEREX.Library.Properties.Resources;


namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class PartnerSelectorPerson : BusinessBase<PartnerSelectorPerson>
    {
        /// <summary>
        /// Has only a getter, so the value is set only by loading, as Fetch does from the data map;
        /// int.MinValue here is what ResultState reads as "no partner".
        /// </summary>
        private static IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDPartner { get { return ReadProperty(IDPartnerProperty); } }

        /// <summary>
        /// Read-only like IDPartner; Fetch passes it to PartnerPositionTreeCollection.Get, so it
        /// must already be loaded when the tree is requested.
        /// </summary>
        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact { get { return ReadProperty(IDContactProperty); } }

        private static IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => p.FirstName, Res.ContactPerson_FirstName);
        public string FirstName { get { return ReadProperty(FirstNameProperty); } set { SetProperty(FirstNameProperty, value); } }

        private static IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => p.LastName, Res.ContactPerson_LastName);
        public string LastName { get { return ReadProperty(LastNameProperty); } set { SetProperty(LastNameProperty, value); } }

        /// <summary>
        /// Kept next to the separate year, month and day parts; the collection's AddItem copies
        /// both the full date and the parts into its appended row.
        /// </summary>
        private static IPropertyInfo<DateTime> BornDateProperty = RegisterProperty<DateTime>(p => p.BornDate, Res.ContactPerson_BornDate);
        public DateTime BornDate { get { return ReadProperty(BornDateProperty); } set { SetProperty(BornDateProperty, value); } }

        private static IPropertyInfo<int> BornYearProperty = RegisterProperty<int>(p => p.BornYear, Res.PartnerSelector_PersonBirthdayYear);
        public int BornYear { get { return ReadProperty(BornYearProperty); } set { SetProperty(BornYearProperty, value); } }

        private static IPropertyInfo<int> BornMonthProperty = RegisterProperty<int>(p => p.BornMonth, Res.PartnerSelector_PersonBirthdayMonth);
        public int BornMonth { get { return ReadProperty(BornMonthProperty); } set { SetProperty(BornMonthProperty, value); } }

        private static IPropertyInfo<int> BornDayProperty = RegisterProperty<int>(p => p.BornDay, Res.PartnerSelector_PersonBirthdayDay);
        public int BornDay { get { return ReadProperty(BornDayProperty); } set { SetProperty(BornDayProperty, value); } }

        private static IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => p.City, Res.Address_City);
        public string City { get { return ReadProperty(CityProperty); } set { SetProperty(CityProperty, value); } }

        private static IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => p.Street, Res.Address_Street);
        public string Street { get { return ReadProperty(StreetProperty); } set { SetProperty(StreetProperty, value); } }

        private static IPropertyInfo<string> HouseNumProperty = RegisterProperty<string>(p => p.HouseNum);
        public string HouseNum { get { return ReadProperty(HouseNumProperty); } set { SetProperty(HouseNumProperty, value); } }

        private static IPropertyInfo<string> ZIPProperty = RegisterProperty<string>(p => p.ZIP);
        public string ZIP { get { return ReadProperty(ZIPProperty); } set { SetProperty(ZIPProperty, value); } }

        private static IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone, Res.PartnerSelector_Phone);
        public string Phone { get { return ReadProperty(PhoneProperty); } set { SetProperty(PhoneProperty, value); } }

        private static IPropertyInfo<string> MobilProperty = RegisterProperty<string>(p => p.Mobil);
        public string Mobil { get { return ReadProperty(MobilProperty); } set { SetProperty(MobilProperty, value); } }

        private static IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email, Res.ContactAddressNet_Value);
        public string Email { get { return ReadProperty(EmailProperty); } set { SetProperty(EmailProperty, value); } }


        private static IPropertyInfo<bool> CanShowPartnerStatsProperty = RegisterProperty<bool>(p => p.CanShowPartnerStats);
        /// <summary>
        /// Loads the value directly and then raises the change notice by name itself, unlike the
        /// SetProperty setters above.
        /// </summary>
        public bool CanShowPartnerStats { get { return ReadProperty(CanShowPartnerStatsProperty); } set { LoadProperty(CanShowPartnerStatsProperty, value); OnPropertyChanged("CanShowPartnerStats"); } }

        private static IPropertyInfo<bool> CanShowPartnerCardRegistrationProperty = RegisterProperty<bool>(p => p.CanShowPartnerCardRegistration);
        public bool CanShowPartnerCardRegistration { get { return ReadProperty(CanShowPartnerCardRegistrationProperty); } set { LoadProperty(CanShowPartnerCardRegistrationProperty, value); OnPropertyChanged("CanShowPartnerCardRegistration"); } }

        /// <summary>
        /// Joins the names of selected nodes that have a parent, skipping nodes whose IDParent is
        /// int.MinValue: a selected root "A" with selected children "B" and "C" gives "B, C". A
        /// null tree gives an empty string.
        /// </summary>
        public string PartnerPositionText { get { return PartnerPositionTreeCollection == null ? string.Empty : string.Join(", ", PartnerPositionTreeCollection.Where(ppt => ppt.Selected && ppt.IDParent != int.MinValue).Select(ppt => ppt.Name).ToArray()); } }

        private static IPropertyInfo<PartnerPositionTreeCollection> PartnerPositionTreeCollectionProperty = RegisterProperty<PartnerPositionTreeCollection>(p => p.PartnerPositionTreeCollection);
        public PartnerPositionTreeCollection PartnerPositionTreeCollection { get { return ReadProperty(PartnerPositionTreeCollectionProperty); } }


        /// <summary>
        /// A new row gives None. A loaded row with IDPartner int.MinValue gives ContactExistsOnly.
        /// Any other loaded row gives ContactAndPartnerExists. So the row appended by the
        /// collection's AddItem reports None, and a fetched row with IDPartner 42 reports
        /// ContactAndPartnerExists.
        /// </summary>
        public PartnerSelector.ResultState ResultState
        {
            get
            {
                if (IsNew)
                {
                    return PartnerSelector.ResultState.None;
                }
                else if (!IsNew && ReadProperty(IDPartnerProperty) == int.MinValue)
                {
                    return PartnerSelector.ResultState.ContactExistsOnly;
                }
                else
                {
                    return PartnerSelector.ResultState.ContactAndPartnerExists;
                }
            }
        }
        /// <summary>
        /// Maps each ResultState to a fixed key string; the default key is used only for a value
        /// outside the three handled states.
        /// </summary>
        public string Icon
        {
            get
            {
                switch (ResultState)
                {
                    case PartnerSelector.ResultState.None:
                        return "ID:7284";
                    case PartnerSelector.ResultState.ContactExistsOnly:
                        return "ID:0524";
                    case PartnerSelector.ResultState.ContactAndPartnerExists:

                        return "ID:0521";
                    default:
                        return "ID:0016";
                }
            }
        }

        /// <summary>
        /// Turns on the stats flag, turns off card registration, and raises change notices for
        /// IDPartner, IDContact and ResultState, because those getters have no setter to raise
        /// them. It returns IDPartner, which is int.MinValue when only the contact exists.
        /// </summary>
        public int ExistingPartner()
        {

            CanShowPartnerStats = true;
            CanShowPartnerCardRegistration = false;
            OnPropertyChanged("IDPartner");
            OnPropertyChanged("IDContact");
            OnPropertyChanged("ResultState");
            return IDPartner;
        }


        protected override void AddBusinessRules()
        {

        }


        /// <summary>
        /// Runs Create after construction so the validation state is set before the caller fills
        /// the fields.
        /// </summary>
        internal static PartnerSelectorPerson New()
        {
            PartnerSelectorPerson selectorPerson = new PartnerSelectorPerson();
            selectorPerson.Create();
            return selectorPerson;
        }

        /// <summary>
        /// The private constructor does the whole load, so the returned row is already marked old.
        /// </summary>
        internal static PartnerSelectorPerson Get(DataMap map)
        {
            return new PartnerSelectorPerson(map);
        }


        private PartnerSelectorPerson(DataMap map)
        {
            Fetch(map);
        }
        private PartnerSelectorPerson() { }

        /// <summary>
        /// Lets the framework rebuild a serialized row through the base class.
        /// </summary>
        private PartnerSelectorPerson(SerializationInfo info, StreamingContext context)
            : base(info, context) { }


        private void Create()
        {
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// The order matters. Values come first because the tree lookup needs IDContact. MarkOld
        /// comes last so the row reports not new and ResultState moves past None.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            LoadProperty(PartnerPositionTreeCollectionProperty, PartnerPositionTreeCollection.Get(IDContact));
            MarkOld();
        }

    }
}
