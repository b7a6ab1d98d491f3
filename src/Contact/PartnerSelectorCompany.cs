/*
 * Represents one row of a company partner search: the company's identifiers, address and contact
 * fields, its selected partner positions, and two flags for which follow-up views may be shown. An
 * item comes either from New, which gives an unsaved blank, or from Get with a DataMap, which
 * copies a fetched row, loads the position tree for its contact and marks the item old.
 * ResultState is derived from IsNew and IDPartner, and Icon and ExistingPartner build on it.
 * int.MinValue marks "no value" for IDPartner and for parent ids in the position tree.
 */
using AvalancheX;
using AvalancheX.Data;
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Serialization;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Selector Partnera.
    /// <para>
    /// Za poslovnog (i budućeg) partnera (Company) odnosno firmu. 
    /// </para>
    /// </summary>
    [Serializable]
    public sealed class PartnerSelectorCompany: BusinessBase<PartnerSelectorCompany>
    {
        #region Properties

        /// <summary>
        /// Has no public setter; a value of int.MinValue here is what ResultState reads as a
        /// contact that has no partner yet.
        /// </summary>
        private static IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner,
            new IPropertyMetadata[] { new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false) });
        public int IDPartner { get { return ReadProperty(IDPartnerProperty); } }

        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact { get { return ReadProperty(IDContactProperty); } }

        private static IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, BRATEREX.Library.Properties.Resources.ContactCompany_Name);
        public string Name
        {
            get { return ReadProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        private static IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID, BRATEREX.Library.Properties.Resources.ContactCompany_NumID);
        public string NumID
        {
            get { return ReadProperty(NumIDProperty); }
            set { SetProperty(NumIDProperty, value); }
        }

        private static IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => p.NumTax, BRATEREX.Library.Properties.Resources.ContactCompany_NumTax);
        public string NumTax
        {
            get { return ReadProperty(NumTaxProperty); }
            set { SetProperty(NumTaxProperty, value); }
        }

        private static IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => p.City, BRATEREX.Library.Properties.Resources.ContactCompany_City);
        public string City
        {
            get { return ReadProperty(CityProperty); }
            set { SetProperty(CityProperty, value); }
        }

        private static IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => p.Street, BRATEREX.Library.Properties.Resources.ContactCompany_Street);
        public string Street
        {
            get { return ReadProperty(StreetProperty); }
            set { SetProperty(StreetProperty, value); }
        }
        private static IPropertyInfo<string> HouseNumProperty = RegisterProperty<string>(p => p.HouseNum);
        public string HouseNum
        {
            get { return ReadProperty(HouseNumProperty); }
            set { SetProperty(HouseNumProperty, value); }
        }

        private static IPropertyInfo<string> ZIPProperty = RegisterProperty<string>(p => p.ZIP);
        public string ZIP
        {
            get { return ReadProperty(ZIPProperty); }
            set { SetProperty(ZIPProperty, value); }
        }

        private static IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone, BRATEREX.Library.Properties.Resources.PartnerSelector_Phone);
        public string Phone
        {
            get { return ReadProperty(PhoneProperty); }
            set { SetProperty(PhoneProperty, value); }
        }

        private static IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email, BRATEREX.Library.Properties.Resources.ContactAddressNet_Value);
        public string Email
        {
            get { return ReadProperty(EmailProperty); }
            set { SetProperty(EmailProperty, value); }
        }
        private static IPropertyInfo<bool> CanShowPartnerStatsProperty = RegisterProperty<bool>(p => p.CanShowPartnerStats);
        public bool CanShowPartnerStats
        {
            get { return ReadProperty(CanShowPartnerStatsProperty); }
            set
            {
                // Stored with LoadProperty rather than the SetProperty the data fields use, so the
                // change notice is raised by hand on the next line to keep bound views in step.
                LoadProperty(CanShowPartnerStatsProperty, value);
                OnPropertyChanged("CanShowPartnerStats");
            }
        }
        private static IPropertyInfo<bool> CanShowPartnerCardRegistrationProperty = RegisterProperty<bool>(p => p.CanShowPartnerCardRegistration);
        public bool CanShowPartnerCardRegistration
        {
            get { return ReadProperty(CanShowPartnerCardRegistrationProperty); }
            set
            {
                LoadProperty(CanShowPartnerCardRegistrationProperty, value);
                OnPropertyChanged("CanShowPartnerCardRegistration");
            }
        }

        /// <summary>
        /// Builds a comma-separated list of the names of selected positions, leaving out entries
        /// whose IDParent is int.MinValue, that is, entries with no parent.
        /// </summary>
        public string PartnerPositionText
        {
            get
            {
                // Items built by New never load the tree, so for them this returns an empty string
                // instead of failing on a null collection.
                if (this.PartnerPositionTreeCollection == null) return string.Empty;
                // For example, selected "A" with parent 5, selected root "B" with IDParent
                // int.MinValue and unselected "C" give just "A".
                string[] positions = this.PartnerPositionTreeCollection.Where(ppt => ppt.Selected && ppt.IDParent != int.MinValue).Select(ppt => ppt.Name).ToArray();
                return string.Join(", ", positions);
            }
        }

        private static IPropertyInfo<PartnerPositionTreeCollection> PartnerPositionTreeCollectionProperty = RegisterProperty<PartnerPositionTreeCollection>(p => p.PartnerPositionTreeCollection);
        public PartnerPositionTreeCollection PartnerPositionTreeCollection { get { return ReadProperty(PartnerPositionTreeCollectionProperty); } }

        /// <summary>
        /// Decided in order: an unsaved item is None; a saved item whose IDPartner is int.MinValue
        /// is ContactExistsOnly; any other saved item is ContactAndPartnerExists.
        /// </summary>
        public PartnerSelector.ResultState ResultState
        {
            get
            {
                if (IsNew) return PartnerSelector.ResultState.None;
                else if (!IsNew && ReadProperty(IDPartnerProperty) == int.MinValue) return PartnerSelector.ResultState.ContactExistsOnly;
                else return PartnerSelector.ResultState.ContactAndPartnerExists;
            }
        }
        /// <summary>
        /// Maps each ResultState value to a fixed icon id string, and any other value falls to the
        /// default id.
        /// </summary>
        public string Icon
        {
            get
            {
                switch (ResultState)
                {
                    case PartnerSelector.ResultState.None: return "ID:7284";
                    case PartnerSelector.ResultState.ContactExistsOnly: return "ID:0524";
                    case PartnerSelector.ResultState.ContactAndPartnerExists: return "ID:0521";
                    default: return "ID:0016";
                }
            }
        }

        /// <summary>
        /// Switches the item to the existing-partner view, with stats shown and card registration
        /// hidden, and returns IDPartner, which is int.MinValue when the contact has no partner.
        /// </summary>
        public int ExistingPartner()
        {
            CanShowPartnerStats = true;
            CanShowPartnerCardRegistration = false;
            // IDPartner, IDContact and ResultState have no setters that would raise change
            // notices, so they are announced here to make bindings read them again.
            OnPropertyChanged("IDPartner");
            OnPropertyChanged("IDContact");
            OnPropertyChanged("ResultState");
            return this.IDPartner;
        }

        #endregion
        /// <summary>
        /// Registers no rules, so the CheckRules call in Create has none from this class to run.
        /// </summary>
        protected override void AddBusinessRules()
        {
        }
        /// <summary>
        /// Creation path for a blank candidate; the item stays new, so its ResultState is None.
        /// </summary>
        internal static PartnerSelectorCompany New()
        {
            var o = new PartnerSelectorCompany();
            o.Create();
            return o;
        }
        /// <summary>
        /// Load path for one fetched row; the private constructor does the work through Fetch.
        /// </summary>
        internal static PartnerSelectorCompany Get(DataMap map)
        {
            return new PartnerSelectorCompany(map);
        }


        #region Root members.
        /// <summary>
        /// Private so that items are made only through New and Get.
        /// </summary>
        private PartnerSelectorCompany()
        { /* Require use of factory methods */
        }
        private PartnerSelectorCompany(DataMap map)
        {
            Fetch(map);
        }
        #endregion
        #region Serializable implementation
        /// <summary>
        /// Lets the base class rebuild the object when it is deserialized.
        /// </summary>
        private PartnerSelectorCompany(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Used by BusinessBase to deserialize object.*/ }
        #endregion
        #region Custom code.
        /// <summary>
        /// Only runs validation; no fields are set, and the position tree stays unloaded.
        /// </summary>
        private void Create()
        {
            ValidationRules.CheckRules();
        }
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            // Must come after FetchValues, because it reads IDContact, which gets its value from
            // the fetched row.
            LoadProperty(PartnerPositionTreeCollectionProperty, PartnerPositionTreeCollection.Get(IDContact));    
            // Marking the item old makes IsNew false, which moves ResultState from None to one of
            // the two fetched states.
            MarkOld();
        }
        #endregion
    }
}
