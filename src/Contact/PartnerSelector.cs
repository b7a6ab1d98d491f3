/*
 * Drives a partner lookup that finds or creates a business partner from one of four inputs: a
 * company number (CompanyNumID) with a country, a person's name with a birth date, a card number,
 * or the anonymous partner. A factory Get fills in the object type, selection mode and default
 * country through Fetch. The UI then fills the inputs, asks CanSearch and calls Search with a
 * SelectedType. Company and person searches load child result collections; when a row's IDPartner
 * or IDContact changes, OnChildChanged copies the pick and a formatted display text up into this
 * object. Int32.MinValue marks an unset number throughout, and Clear resets the inputs to that
 * value.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Components;
using AvalancheX.Security;
using AvalancheX.Transport;
using BRATEREX.Library.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AvalancheX.Validation;
using AvalancheX.Transport.Client;
using System.Runtime.Serialization;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Třída pro výběr obchodního partnera (tj. firma / osoba / karta / anonym)
    /// </summary>
    [Serializable]
    [RunLocal(DataPortalOperation.Fetch)]
    public sealed class PartnerSelector : BusinessBase<PartnerSelector>
    {
        /// <summary>
        /// Object types for which the company search is offered. IsCompanyVisible tests
        /// IDObjectType against this list. For 3020 the company pane shows, but because 3020 is not
        /// in the person list below, the person pane does not.
        /// </summary>
        private readonly List<int> CompanyPartnerType = new List<int> { 3010, 3020, 3030, 3040 };
        /// <summary>
        /// Object types for which IsPersonVisible offers the person search. Both 3010 and 3030 are
        /// also in the company list, so those types get both panes.
        /// </summary>
        private readonly List<int> PersonPartnerType = new List<int> { 3010, 3030 };
        /// <summary>
        /// Every property is registered with a TrackStatus that marks it as not a visible member.
        /// The overloads that also pass a Resources string attach a localized label to the
        /// property.
        /// </summary>
        private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<SelectionMode> ModeProperty = RegisterProperty<SelectionMode>(p => p.Mode, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<string> CardNumberProperty = RegisterProperty<string>(p => p.CardNumber, Resources.PartnerSelector_CardNumber, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> CardNumberIDBarCodeTypeProperty = RegisterProperty<int>(p => p.CardNumberIDBarCodeType, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<string> CompanyNumIDProperty = RegisterProperty<string>(p => p.CompanyNumID, Resources.ContactCompany_NumID, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> CompanyIDCountryProperty = RegisterProperty<int>(p => p.CompanyIDCountry, Resources.ContactCompany_IDCountry, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<string> PersonFirstNameProperty = RegisterProperty<string>(p => p.PersonFirstName, Resources.PartnerFilter_FirstName, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<string> PersonLastNameProperty = RegisterProperty<string>(p => p.PersonLastName, Resources.ContactPerson_LastName, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> PersonBornDayProperty = RegisterProperty<int>(p => p.PersonBornDay, Resources.PartnerSelector_PersonBirthdayDay, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> PersonBornMonthProperty = RegisterProperty<int>(p => p.PersonBornMonth, Resources.PartnerSelector_PersonBirthdayMonth, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<int> PersonBornYearProperty = RegisterProperty<int>(p => p.PersonBornYear, Resources.PartnerSelector_PersonBirthdayYear, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<string> SelectedPartnerProperty = RegisterProperty<string>(p => p.SelectedPartner, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<PartnerSelectorCompanyCollection>
            PartnerSelectorCompanyCollectionProperty = RegisterProperty<PartnerSelectorCompanyCollection>(p => p.PartnerSelectorCompanyCollection, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<PartnerSelectorPersonCollection>
            PartnerSelectorPersonCollectionProperty = RegisterProperty<PartnerSelectorPersonCollection>(p => p.PartnerSelectorPersonCollection, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<bool> CanShowPartnerStatsProperty = RegisterProperty<bool>(p => p.CanShowPartnerStats, new TrackStatus(isVisibleMember: false));
        private static IPropertyInfo<bool> CanShowPartnerCardRegistrationProperty = RegisterProperty<bool>(p => p.CanShowPartnerCardRegistration, new TrackStatus(isVisibleMember: false));

        /// <summary>
        /// Příznak kartového nebo anonymního partnera
        /// </summary>
        public bool IsCardOrAnonymousPartner { get; private set; }

        /// <summary>
        /// Set only by SetCode during Fetch, and left unset for object types other than 3010 and
        /// 3020.
        /// </summary>
        public string Code
        {
            get { return ReadProperty(CodeProperty); }
            private set { SetProperty(CodeProperty, value); }
        }
        /// <summary>
        /// Read-only to callers. Search writes it for card and anonymous picks, OnChildChanged
        /// writes it when a result row changes its IDPartner, and Clear resets it to
        /// Int32.MinValue.
        /// </summary>
        public int IDPartner
        {
            get { return ReadProperty(IDPartnerProperty); }
        }
        /// <summary>
        /// Filled by Search for card and anonymous picks and by OnChildChanged from the chosen row.
        /// After an anonymous pick it equals Core.CoreModule.PartnerIDAnonymous.
        /// </summary>
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
        }
        /// <summary>
        /// Set from the criteria in Fetch. It decides which search panes are visible and is passed
        /// to both collection lookups.
        /// </summary>
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
            set
            {
                SetProperty(IDObjectTypeProperty, value);
            }
        }
        /// <summary>
        /// Set from the criteria in Fetch. Existing turns on the card and anonymous panes, and the
        /// value is forwarded to both collection lookups.
        /// </summary>
        public SelectionMode Mode
        {
            get { return ReadProperty(ModeProperty); }
            set
            {
                SetProperty(ModeProperty, value);
            }
        }
        public string CardNumber
        {
            get { return ReadProperty(CardNumberProperty); }
            set { SetProperty(CardNumberProperty, value); }
        }
        /// <summary>
        /// Bar-code type read by the EAN rule on CardNumber. Fetch sets it to 1, and only that
        /// private setter writes it.
        /// </summary>
        public int CardNumberIDBarCodeType
        {
            get { return ReadProperty(CardNumberIDBarCodeTypeProperty); }
            private set { SetProperty(CardNumberIDBarCodeTypeProperty, value); }
        }
        public string CompanyNumID
        {
            get { return ReadProperty(CompanyNumIDProperty); }
            set { SetProperty(CompanyNumIDProperty, value); }
        }
        public int CompanyIDCountry
        {
            get { return ReadProperty(CompanyIDCountryProperty); }
            set { SetProperty(CompanyIDCountryProperty, value); }
        }
        public string PersonFirstName
        {
            get { return ReadProperty(PersonFirstNameProperty); }
            set { SetProperty(PersonFirstNameProperty, value); }
        }
        public string PersonLastName
        {
            get { return ReadProperty(PersonLastNameProperty); }
            set { SetProperty(PersonLastNameProperty, value); }
        }
        public int PersonBornDay
        {
            get { return ReadProperty(PersonBornDayProperty); }
            set { SetProperty(PersonBornDayProperty, value); }
        }
        public int PersonBornMonth
        {
            get { return ReadProperty(PersonBornMonthProperty); }
            set { SetProperty(PersonBornMonthProperty, value); }
        }
        public int PersonBornYear
        {
            get { return ReadProperty(PersonBornYearProperty); }
            set { SetProperty(PersonBornYearProperty, value); }
        }
        /// <summary>
        /// Readable text for the chosen partner. Search builds it for card and anonymous picks, and
        /// OnChildChanged builds it from a result row's name and address fields.
        /// </summary>
        public string SelectedPartner
        {
            get { return ReadProperty(SelectedPartnerProperty); }
            set
            {
                SetProperty(SelectedPartnerProperty, value);
            }
        }
        /// <summary>
        /// Reading this goes through the collection getter, so it may trigger the lazy company
        /// fetch. A single match does not count: with Count 1 the result is false, and with 2 or
        /// more it is true. It is also false whenever IsCompanyVisible is false.
        /// </summary>
        public bool CanShowCompanyResults
        {
            get
            {
                if (this.PartnerSelectorCompanyCollection == null)
                    return false;

                return IsCompanyVisible && PartnerSelectorCompanyCollection.Count > 1;
            }
        }
        /// <summary>
        /// Applies the same rule as CanShowCompanyResults to the person collection and
        /// IsPersonVisible. Neither property has a backing field, so Search raises change
        /// notifications for both by name.
        /// </summary>
        public bool CanShowPersonResults
        {
            get
            {
                if (this.PartnerSelectorPersonCollection == null)
                    return false;

                return IsPersonVisible && PartnerSelectorPersonCollection.Count > 1;
            }
        }

        /// <summary>
        /// Zobrazit statistiky partnera
        /// </summary>
        public bool CanShowPartnerStats
        {
            get { return GetProperty(CanShowPartnerStatsProperty); }
            // Stores the value with LoadProperty and then announces the change explicitly. Search
            // and OnChildChanged use this setter to hide statistics for the anonymous partner,
            // while mirroring a child's flag uses LoadProperty directly.
            set
            {
                LoadProperty(CanShowPartnerStatsProperty, value);
                OnPropertyChanged("CanShowPartnerStats");
            }

        }

        /// <summary>
        /// Zobrazit registraci kartového partnera
        /// </summary>
        public bool CanShowPartnerCardRegistration
        {
            get { return GetProperty(CanShowPartnerCardRegistrationProperty); }
            // Uses the same pattern as CanShowPartnerStats: LoadProperty followed by an explicit
            // OnPropertyChanged for the card registration flag.
            set
            {
                LoadProperty(CanShowPartnerCardRegistrationProperty, value);
                OnPropertyChanged("CanShowPartnerCardRegistration");
            }

        }

        public PartnerSelectorCompanyCollection PartnerSelectorCompanyCollection
        {
            get
            {
                // Lazy load. The first read after CompanyNumID is filled and CompanyIDCountry is
                // set fetches the matching companies. Before that it returns whatever the field
                // holds, possibly null, which the CanShow properties guard against. Later reads
                // reuse the loaded collection, so changed inputs only take effect through Search,
                // which replaces it.
                if (!FieldManager.FieldHasValue(PartnerSelectorCompanyCollectionProperty) && !string.IsNullOrEmpty(CompanyNumID) && CompanyIDCountry != Int32.MinValue)
                {
                    LoadProperty(PartnerSelectorCompanyCollectionProperty, PartnerSelectorCompanyCollection.Get(IDObjectType, Mode, CompanyNumID, CompanyIDCountry));
                }
                return ReadProperty(PartnerSelectorCompanyCollectionProperty);
            }
        }
        public PartnerSelectorPersonCollection PartnerSelectorPersonCollection
        {
            get
            {
                // The person lazy load needs only the first and last name. Birth day, month and
                // year are passed as they stand, including Int32.MinValue when unset.
                if (!FieldManager.FieldHasValue(PartnerSelectorPersonCollectionProperty) && !string.IsNullOrEmpty(PersonFirstName) && !string.IsNullOrEmpty(PersonLastName))
                {
                    LoadProperty(PartnerSelectorPersonCollectionProperty,
                        PartnerSelectorPersonCollection.Get(IDObjectType, Mode, PersonFirstName, PersonLastName, PersonBornDay, PersonBornMonth, PersonBornYear));
                }
                return ReadProperty(PartnerSelectorPersonCollectionProperty);
            }
        }
        /// <summary>
        /// IsCardVisible and IsAnonymousVisible both depend only on Mode being Existing. In NewOnly
        /// and NewHandled the card and anonymous panes are hidden.
        /// </summary>
        public bool IsCardVisible
        {
            get { return Mode == SelectionMode.Existing; }
        }
        public bool IsCompanyVisible
        {
            get { return CompanyPartnerType.Contains(IDObjectType); }
        }
        public bool IsPersonVisible
        {
            get { return PersonPartnerType.Contains(IDObjectType); }
        }
        public bool IsAnonymousVisible
        {
            get { return Mode == SelectionMode.Existing; }
        }
        /// <summary>
        /// Whole-object validity is checked first, so any broken rule, even on an unrelated field,
        /// blocks every search type. Each type then checks its own inputs against the empty-string
        /// and Int32.MinValue sentinels.
        /// </summary>
        public bool CanSearch(SelectedType selectedType)
        {
            if (!IsValid)
                return false;

            switch (selectedType)
            {
                case SelectedType.Company:
                    if (!string.IsNullOrEmpty(CompanyNumID))
                        return !CompanyIDCountry.Equals(Int32.MinValue);
                    else
                        return false;
                // A person search needs first name, last name, day and month, but the year may
                // stay unset. This matches ValueRequired, which accepts a day and month without a
                // year.
                case SelectedType.Person:
                    if (!string.IsNullOrEmpty(PersonFirstName) && !string.IsNullOrEmpty(PersonLastName))
                    {
                        if (!PersonBornDay.Equals(Int32.MinValue))
                        {
                            if (!PersonBornMonth.Equals(Int32.MinValue))
                                return true;
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                case SelectedType.Card:
                    // The card number must be non-empty and have no broken rule of its own; the
                    // rule attached to it is the EAN check against CardNumberIDBarCodeType.
                    return !string.IsNullOrEmpty(CardNumber) && !ValidationRules.GetBrokenRules().GetBrokenRules("CardNumber").Any();
                // The anonymous pick needs no input, only a valid object.
                case SelectedType.Anonymous:
                    return true;
                // Any other value throws, including 0, which has no member because Company starts
                // at 1.
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Checks FieldHasValue before touching each collection, so clearing never goes through a
        /// getter's lazy fetch. Loaded collections are emptied in place rather than replaced.
        /// </summary>
        public void ClearResults()
        {
            if (FieldManager.FieldHasValue(PartnerSelectorCompanyCollectionProperty))
            {
                this.PartnerSelectorCompanyCollection.Clear();
            }
            if (FieldManager.FieldHasValue(PartnerSelectorPersonCollectionProperty))
            {
                this.PartnerSelectorPersonCollection.Clear();
            }

        }
        /// <summary>
        /// The return value depends on the branch. It is false when CanSearch fails or the card has
        /// no contact, and true for a found card. It is null for anonymous. For company or person
        /// it is the first row lacking both IDs, or null. Callers must test the type of the result,
        /// not just whether it is set.
        /// </summary>
        public object Search(SelectedType selectedType)
        {
            if (!CanSearch(selectedType))
                return false;

            // Any view still bound to an old collection instance sees it emptied even before the
            // new collection is stored below.
            ClearResults();

            int idContact, idPartner;

            switch (selectedType)
            {
                case SelectedType.Company:
                    IsCardOrAnonymousPartner = false;

                    // Fetches anew with SetProperty, bypassing the getter's lazy-load guard, so
                    // repeated searches with changed inputs get fresh rows. Afterwards the getter
                    // only reads the field, because FieldHasValue is now true.
                    SetProperty(PartnerSelectorCompanyCollectionProperty, PartnerSelectorCompanyCollection.Get(IDObjectType, Mode, CompanyNumID, CompanyIDCountry));

                    // Picks the first row whose IDContact and IDPartner are both Int32.MinValue,
                    // meaning a row with no stored contact or partner. FirstOrDefault gives null
                    // when every row carries an ID.
                    PartnerSelectorCompany returnData =
                        PartnerSelectorCompanyCollection.Where(psc => psc.IDContact == Int32.MinValue && psc.IDPartner == Int32.MinValue).FirstOrDefault();

                    // Both computed visibility flags are announced because they have no field of
                    // their own and depend on the replaced collection.
                    OnPropertyChanged("CanShowCompanyResults");
                    OnPropertyChanged("CanShowPersonResults");
                    return returnData;
                case SelectedType.Person:
                    IsCardOrAnonymousPartner = false;

                    SetProperty(PartnerSelectorPersonCollectionProperty,
                        PartnerSelectorPersonCollection.Get(IDObjectType, Mode, PersonFirstName, PersonLastName, PersonBornDay, PersonBornMonth, PersonBornYear));

                    PartnerSelectorPerson returnData2 =
                        PartnerSelectorPersonCollection.Where(psp => psp.IDContact == Int32.MinValue && psp.IDPartner == Int32.MinValue).FirstOrDefault();

                    OnPropertyChanged("CanShowCompanyResults");
                    OnPropertyChanged("CanShowPersonResults");
                    return returnData2;
                case SelectedType.Card:
                    // Card and anonymous picks set this flag to true; company and person searches
                    // set it to false.
                    IsCardOrAnonymousPartner = true;

                    // Looks up the card among partners of type 3010. The casts below assume the
                    // returned dictionary holds IDContact, IDPartner and ContactName entries.
                    Dictionary<string, object> result = PartnerExists.Execute(IdentityType.Card, CardNumber, new int[] { 3010 });

                    idContact = (Int32)result["IDContact"];
                    // With no contact for the card there is nothing to select, so the search
                    // reports false and leaves the IDs unchanged.
                    if (idContact.Equals(Int32.MinValue))
                        return false;

                    // A contact that has no partner record gets one created on the spot as a 3010
                    // partner for the current user's owner and user, and the new ID is used.
                    if (((Int32)result["IDPartner"]).Equals(Int32.MinValue))
                    {
                        idPartner =
                            PartnerInsert.Execute(ApplicationContext.User.Identity.IDOwner
                            , idContact
                            , 3010 /* zakaznik */
                            , ApplicationContext.User.Identity.IDUser
                            , 1 /* true */
                            , 1 /* true */
                            , 2);
                    }
                    else
                    {
                        idPartner = (Int32)result["IDPartner"];
                    }

                    // The three values are written together after the lookup, so they describe the
                    // same card holder.
                    SetProperty(SelectedPartnerProperty, (String)result["ContactName"]);
                    SetProperty(IDContactProperty, idContact);
                    SetProperty(IDPartnerProperty, idPartner);

                    OnPropertyChanged("CanShowCompanyResults");
                    OnPropertyChanged("CanShowPersonResults");

                    return true;
                case SelectedType.Anonymous:
                    IsCardOrAnonymousPartner = true;
                    // The anonymous contact ID comes from Core.CoreModule.PartnerIDAnonymous. Its
                    // partner ID is read from the PartnerAnonymousX dial entry with that ID, and
                    // the cast assumes the entry is a PartnerAnonymousEntry.
                    idPartner = ((PartnerAnonymousEntry)(ToolSupport.GetDial("PartnerAnonymousX").GetEntry("ID", Core.CoreModule.PartnerIDAnonymous))).IDPartner;

                    // If no partner exists yet for the anonymous contact, one is created with the
                    // same arguments as in the card branch.
                    if (idPartner.Equals(Int32.MinValue))
                    {
                        idPartner =
                            PartnerInsert.Execute(ApplicationContext.User.Identity.IDOwner
                            , Core.CoreModule.PartnerIDAnonymous
                            , 3010 /* zakaznik */
                            , ApplicationContext.User.Identity.IDUser
                            , 1 /* true */
                            , 1 /* true */
                            , 2);
                    }

                    SetProperty(IDPartnerProperty, idPartner);
                    SetProperty(IDContactProperty, Core.CoreModule.PartnerIDAnonymous);
                    SetProperty(SelectedPartnerProperty, Resources.OrderOutCustomerSearch_Anonymous);

                    OnPropertyChanged("CanShowCompanyResults");
                    OnPropertyChanged("CanShowPersonResults");

                    // Statistics and card registration are hidden for the anonymous partner,
                    // through the setters so the change is announced.
                    CanShowPartnerStats = false;
                    CanShowPartnerCardRegistration = false;
                    return null;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Reacts to property changes inside the company and person result rows. A row's IDPartner
        /// change copies that ID and a display string up here. Changes to the flags and to
        /// IDContact are mirrored as well. All of these values are stored with LoadProperty.
        /// </summary>
        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            base.OnChildChanged(e);

            // Child notifications that carry no property arguments are ignored.
            if (e.PropertyChangedArgs != null)
            {
                switch (e.PropertyChangedArgs.PropertyName)
                {
                    case "IDPartner":
                        StringBuilder displayText;
                        // Example: Name "Alfa", Street "Nova", HouseNum "12", City "Brno", ZIP
                        // "60200" and an empty Phone give "Alfa, Nova 12, Brno, 60200". Each empty
                        // part is skipped along with its separator, and a position text is
                        // appended after "; Pozice: ".
                        if (e.ChildObject is PartnerSelectorCompany)
                        {
                            displayText = new StringBuilder();
                            displayText.Append((e.ChildObject as PartnerSelectorCompany).Name);

                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorCompany).Street))
                            {
                                displayText.AppendFormat(", {0}", (e.ChildObject as PartnerSelectorCompany).Street);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorCompany).HouseNum))
                            {
                                displayText.AppendFormat(" {0}", (e.ChildObject as PartnerSelectorCompany).HouseNum);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorCompany).City))
                            {
                                displayText.AppendFormat(", {0}", (e.ChildObject as PartnerSelectorCompany).City);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorCompany).ZIP))
                            {
                                displayText.AppendFormat(", {0}", (e.ChildObject as PartnerSelectorCompany).ZIP);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorCompany).Phone))
                            {
                                displayText.AppendFormat(", {0}", (e.ChildObject as PartnerSelectorCompany).Phone);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorCompany).PartnerPositionText))
                            {
                                displayText.AppendFormat("; Pozice: {0}", (e.ChildObject as PartnerSelectorCompany).PartnerPositionText);
                            }

                            LoadProperty(IDPartnerProperty, (e.ChildObject as PartnerSelectorCompany).IDPartner);
                            LoadProperty(SelectedPartnerProperty, displayText.ToString());
                        }
                        else if (e.ChildObject is PartnerSelectorPerson)
                        {
                            displayText = new StringBuilder();
                            // Starts with first and last name and then follows the company layout,
                            // but labels the phone "Telefon:" and adds a "Mobil:" part. For
                            // example, FirstName "A", LastName "B" and only Phone "123" filled
                            // give "A B, Telefon: 123".
                            displayText.AppendFormat("{0} {1}", (e.ChildObject as PartnerSelectorPerson).FirstName, (e.ChildObject as PartnerSelectorPerson).LastName);

                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorPerson).Street))
                            {
                                displayText.AppendFormat(", {0}", (e.ChildObject as PartnerSelectorPerson).Street);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorPerson).HouseNum))
                            {
                                displayText.AppendFormat(" {0}", (e.ChildObject as PartnerSelectorPerson).HouseNum);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorPerson).City))
                            {
                                displayText.AppendFormat(", {0}", (e.ChildObject as PartnerSelectorPerson).City);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorPerson).ZIP))
                            {
                                displayText.AppendFormat(", {0}", (e.ChildObject as PartnerSelectorPerson).ZIP);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorPerson).Phone))
                            {
                                displayText.AppendFormat(", Telefon: {0}", (e.ChildObject as PartnerSelectorPerson).Phone);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorPerson).Mobil))
                            {
                                displayText.AppendFormat(", Mobil: {0}", (e.ChildObject as PartnerSelectorPerson).Mobil);
                            }
                            if (!string.IsNullOrEmpty((e.ChildObject as PartnerSelectorPerson).PartnerPositionText))
                            {
                                displayText.AppendFormat("; Pozice: {0}", (e.ChildObject as PartnerSelectorPerson).PartnerPositionText);
                            }

                            LoadProperty(IDPartnerProperty, (e.ChildObject as PartnerSelectorPerson).IDPartner);
                            LoadProperty(SelectedPartnerProperty, displayText.ToString());
                        }
                        break;
                    // The parent's statistics flag follows whichever row last changed its own
                    // flag; the card registration case below works the same way.
                    case "CanShowPartnerStats":
                        if (e.ChildObject is PartnerSelectorCompany)
                        {
                            LoadProperty(CanShowPartnerStatsProperty, (e.ChildObject as PartnerSelectorCompany).CanShowPartnerStats);
                        }
                        else if (e.ChildObject is PartnerSelectorPerson)
                        {
                            LoadProperty(CanShowPartnerStatsProperty, (e.ChildObject as PartnerSelectorPerson).CanShowPartnerStats);
                        }
                        break;
                    case "CanShowPartnerCardRegistration":
                        if (e.ChildObject is PartnerSelectorCompany)
                        {
                            LoadProperty(CanShowPartnerCardRegistrationProperty, (e.ChildObject as PartnerSelectorCompany).CanShowPartnerCardRegistration);
                        }
                        else if (e.ChildObject is PartnerSelectorPerson)
                        {
                            LoadProperty(CanShowPartnerCardRegistrationProperty, (e.ChildObject as PartnerSelectorPerson).CanShowPartnerCardRegistration);
                        }
                        break;
                    // Copies the row's contact ID. If it is the anonymous contact, statistics and
                    // card registration are hidden through the announcing setters.
                    case "IDContact":
                        if (e.ChildObject is PartnerSelectorCompany)
                        {
                            LoadProperty(IDContactProperty, (e.ChildObject as PartnerSelectorCompany).IDContact);
                        }
                        else if (e.ChildObject is PartnerSelectorPerson)
                        {
                            LoadProperty(IDContactProperty, (e.ChildObject as PartnerSelectorPerson).IDContact);
                        }

                        if (IDContact.Equals(Core.CoreModule.PartnerIDAnonymous))
                        {
                            CanShowPartnerStats = false;
                            CanShowPartnerCardRegistration = false;
                        }

                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Resets every search input to empty or Int32.MinValue and drops the selected partner and
        /// both IDs. CompanyIDCountry, Mode, IDObjectType and any loaded result collections are
        /// left as they are.
        /// </summary>
        public void Clear()
        {
            CardNumber = string.Empty;
            CompanyNumID = string.Empty;
            PersonFirstName = string.Empty;
            PersonLastName = string.Empty;
            PersonBornDay = Int32.MinValue;
            PersonBornMonth = Int32.MinValue;
            PersonBornYear = Int32.MinValue;
            SelectedPartner = string.Empty;
            SetProperty(IDPartnerProperty, Int32.MinValue);
            SetProperty(IDContactProperty, Int32.MinValue);
        }
        /// <summary>
        /// The card number must be a well-formed EAN of the type held in CardNumberIDBarCodeType.
        /// The company number is capped at 50 characters and each name part at 200.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.EanWellFormed, new CommonRules.EanRuleArgs(CardNumberProperty, CardNumberIDBarCodeTypeProperty));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CompanyNumIDProperty, 50));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PersonFirstNameProperty, 200));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PersonLastNameProperty, 200));

            // Birth date parts are range-checked: day 1 to 31, month 1 to 12, and year 1800 up to
            // the current year taken from DateTimeSupport.CESTToday.
            ValidationRules.AddRule(CommonRules.MinValue<int>, new CommonRules.MinValueRuleArgs<int>(PersonBornDayProperty, 1));
            ValidationRules.AddRule(CommonRules.MinValue<int>, new CommonRules.MinValueRuleArgs<int>(PersonBornMonthProperty, 1));
            ValidationRules.AddRule(CommonRules.MinValue<int>, new CommonRules.MinValueRuleArgs<int>(PersonBornYearProperty, 1800));

            ValidationRules.AddRule(CommonRules.MaxValue<int>, new CommonRules.MaxValueRuleArgs<int>(PersonBornDayProperty, 31));
            ValidationRules.AddRule(CommonRules.MaxValue<int>, new CommonRules.MaxValueRuleArgs<int>(PersonBornMonthProperty, 12));
            ValidationRules.AddRule(CommonRules.MaxValue<int>, new CommonRules.MaxValueRuleArgs<int>(PersonBornYearProperty, (DateTimeSupport.CESTToday.Year)));

            // ValueRequired is attached to each of the three parts, so a partial date is reported
            // on every one of those fields.
            ValidationRules.AddRule(ValueRequired<int>, new RuleArgs(PersonBornDayProperty));
            ValidationRules.AddRule(ValueRequired<int>, new RuleArgs(PersonBornMonthProperty));
            ValidationRules.AddRule(ValueRequired<int>, new RuleArgs(PersonBornYearProperty));

            // Editing the day rechecks month and year, and editing the month rechecks the year.
            // This keeps the combined ValueRequired result current on all three fields.
            ValidationRules.AddDependentProperty(PersonBornDayProperty, PersonBornMonthProperty, true);
            ValidationRules.AddDependentProperty(PersonBornDayProperty, PersonBornYearProperty, true);
            ValidationRules.AddDependentProperty(PersonBornMonthProperty, PersonBornYearProperty, true);
        }

        /// <summary>
        /// Accepts three combinations: no part set, day and month without a year, or all three set.
        /// Any other mix fails, for example day 5 and year 1990 with no month, or a year alone.
        /// </summary>
        private static RuleResult ValueRequired<T>(object target, RuleArgs e) where T : IComparable
        {
            PartnerSelector obj = target as PartnerSelector;

            if (obj.PersonBornDay == Int32.MinValue && obj.PersonBornMonth == Int32.MinValue && obj.PersonBornYear == Int32.MinValue)
            {
                return true;
            }
            else if (obj.PersonBornYear == Int32.MinValue && obj.PersonBornDay != Int32.MinValue && obj.PersonBornMonth != Int32.MinValue)
            {
                return true;
            }
            else if (obj.PersonBornYear != Int32.MinValue && obj.PersonBornDay != Int32.MinValue && obj.PersonBornMonth != Int32.MinValue)
            {
                return true;
            }

            return RuleResult.Failure(Resources.PartnerSelector_PersonInvalidDate);
        }

        /// <summary>
        /// Callback-based factory. It sends the same Criteria through the data portal as the
        /// synchronous overload.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerSelector>> callback, int idObjectType, SelectionMode mode, int idCountry)
        {
            DataPortal.BeginFetch<PartnerSelector>(new Criteria(idObjectType, mode, idCountry), callback);
        }
        public static PartnerSelector Get(int idObjectType, SelectionMode mode, int idCountry)
        {
            return Get(new Criteria(idObjectType, mode, idCountry));
        }
        /// <summary>
        /// On the server the object is built and filled directly by Fetch. Elsewhere the data
        /// portal performs the fetch, which reaches the same Fetch through DataPortalFetch.
        /// </summary>
        private static PartnerSelector Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PartnerSelector();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<PartnerSelector>(criteria);
            }
        }
        /// <summary>
        /// Task-based counterpart of the callback overload, using the same three criteria values.
        /// </summary>
        public static Task<PartnerSelector> GetAsync(int idObjectType, SelectionMode mode, int idCountry)
        {
            return DataPortal.FetchAsync<PartnerSelector>(new Criteria(idObjectType, mode, idCountry));
        }
        private PartnerSelector()
        {
            /* Force use of factory methods. */
        }

        /// <summary>
        /// Restores the object through the base class when it is deserialized.
        /// </summary>
        private PartnerSelector(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only types 3010 and 3020 get a Code; any other type leaves it unset.
        /// </summary>
        private void SetCode(int idObjectType)
        {
            switch (idObjectType)
            {
                case 3010 /* zakaznik */:
                    Code = "PartnerCustomerSelector";
                    break;
                case 3020 /* dodavatel */:
                    Code = "PartnerSupplierSelector";
                    break;
            }
        }
        /// <summary>
        /// Fills in the starting state: object type and mode from the criteria, bar-code type 1 for
        /// the EAN rule, and a default country. SetCode reads the type from the criteria, so it
        /// does not depend on IDObjectType being stored first.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            SetCode(criteria.IDObjectType);
            IDObjectType = criteria.IDObjectType;
            Mode = criteria.Mode;
            CardNumberIDBarCodeType = 1 /* EAN 13 */;
            // Example: Get(3010, mode, Int32.MinValue) yields CompanyIDCountry 53, while any other
            // country ID passes through unchanged.
            CompanyIDCountry = criteria.IDCountry != Int32.MinValue ? criteria.IDCountry : 53 /* Česká republika */ ;

            // Called after all the setters above, so the object is returned as fetched rather than
            // new.
            MarkOld();
        }
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        /// <summary>
        /// Carries object type, mode and country through the data portal. The setters are private
        /// and the constructor is the only place that writes them.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            private static IPropertyInfo<SelectionMode> ModeProperty = RegisterProperty<SelectionMode>(p => p.Mode);
            private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);

            public int IDObjectType
            {
                get { return ReadProperty(IDObjectTypeProperty); }
                private set { LoadProperty(IDObjectTypeProperty, value); }
            }
            public SelectionMode Mode
            {
                get { return ReadProperty(ModeProperty); }
                private set { LoadProperty(ModeProperty, value); }
            }
            public int IDCountry
            {
                get { return ReadProperty(IDCountryProperty); }
                private set { LoadProperty(IDCountryProperty, value); }
            }
            public Criteria(int idObjectType, SelectionMode mode, int idCountry)
            {
                IDObjectType = idObjectType;
                Mode = mode;
                IDCountry = idCountry;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        /// <summary>
        /// Only Existing is tested in this class, where it enables the card and anonymous panes.
        /// </summary>
        public enum SelectionMode
        {
            NewOnly = 0,
            NewHandled,
            Existing
        }
        /// <summary>
        /// Selects the branch in CanSearch and Search. Numbering starts at 1, so the default value
        /// 0 matches no member.
        /// </summary>
        public enum SelectedType
        {
            Company = 1,
            Person,
            Card,
            Anonymous
        }
        public enum ResultState
        {
            None,
            ContactExistsOnly,
            ContactAndPartnerExists
        }
    }
}
