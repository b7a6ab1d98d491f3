/*
 * Represents one contact's postal address as an editable business object: street, house number,
 * district, city, ZIP, country, GPS coordinates and a child ContactRegion. Static factories either
 * run the create or fetch code in place when already on the server, or hand the work to
 * DataPortal, which calls back into DataPortalCreate and DataPortalFetch. Saving arrives at
 * DataPortalUpdate, which wraps Update in a transaction scope. Property setters raise extra change
 * notifications, and changes to IDCountry or ZIP are pushed into ContactRegion, whose city can
 * overwrite City. Validation rules cap string lengths, check coordinate text and pattern-check
 * Czech postcodes, and SuppressValidation switches off the length and ZIP checks.
 */
using System;
using System.Linq.Expressions;

using BRATEREX.Library;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable]
    public class ContactAddressPost : AvalancheX.BusinessBase<ContactAddressPost>, AvalancheX.Business.ObjectLogging.ILogChange
    {
        #region Fields
        /// <summary>
        /// Country ID used as the default for new addresses and as the only country whose ZIP gets
        /// a pattern check in ZipFormat.
        /// </summary>
        private const int CountryIDCzechRepublic = 53;

        /// <summary>
        /// Marked NonSerialized, so it returns to false whenever the object is serialized and
        /// deserialized; the flag must be set again on the copy the caller ends up holding.
        /// </summary>
        [NonSerialized]
        private bool _suppressValidation;

        /// <summary>
        /// Read by the StringMaxLength and ZipFormat rule wrappers, which pass while it is true.
        /// Setting it does not itself run any rule.
        /// </summary>
        public void SuppressValidation(bool value)
        {
            _suppressValidation = value;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Key of the address, and every LogHistory entry below names this property as the key for
        /// its logged column. Its metadata is Fetch(false), unlike the converter-bearing Fetch
        /// entries on the GPS properties.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false) });
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
            set { SetProperty(IDContactProperty, value); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> AltNameProperty = RegisterProperty<string>(p => p.AltName, BRATEREX.Library.Properties.Resources.ContactCompany_AltName, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.ALTNAME", IDContactProperty) });
        public string AltName
        {
            get { return ReadProperty(AltNameProperty); }
            set { SetProperty(AltNameProperty, value); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => p.Street, BRATEREX.Library.Properties.Resources.ContactCompany_Street, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.STREET", IDContactProperty) });
        public string Street
        {
            get { return ReadProperty(StreetProperty); }
            // The Street, City, ZIP, HouseNum, District and IDCountry setters each also raise a
            // notification for GoogleMapsAddress, so anything bound to that name refreshes when
            // any address part changes; AltName does not.
            set { SetProperty(StreetProperty, value); OnPropertyChanged("GoogleMapsAddress"); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => p.City, BRATEREX.Library.Properties.Resources.ContactCompany_City, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.CITY", IDContactProperty) });
        public string City
        {
            get { return ReadProperty(CityProperty); }
            set { SetProperty(CityProperty, value); OnPropertyChanged("GoogleMapsAddress"); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> ZIPProperty = RegisterProperty<string>(p => p.ZIP, BRATEREX.Library.Properties.Resources.ContactCompany_Zip, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.ZIP", IDContactProperty) });
        public string ZIP
        {
            get { return ReadProperty(ZIPProperty); }
            set { SetProperty(ZIPProperty, value); OnPropertyChanged("GoogleMapsAddress"); }
        }

        /// <summary>
        /// The same DecimalDegreeStringConverter instance is attached to fetch, insert and update,
        /// so the text is converted both when read from the database and when written back. The
        /// in-memory value is what DecimalDegreeStringFormat checks.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> GPSLatProperty = RegisterProperty<string>(p => p.GPSLat, BRATEREX.Library.Properties.Resources.ContactAddressPost_GPSLat, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch() { Converter = AvalancheX.Data.DataConverterBase<DecimalDegreeStringConverter, string, string>.Instance }, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert() { Converter = AvalancheX.Data.DataConverterBase<DecimalDegreeStringConverter, string, string>.Instance }, new AvalancheX.Business.FieldManager.PropertyMetadata.Update() { Converter = AvalancheX.Data.DataConverterBase<DecimalDegreeStringConverter, string, string>.Instance }, new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.GPSLAT", IDContactProperty ) });
        public string GPSLat
        {
            get { return ReadProperty(GPSLatProperty); }
            // Notifies GoogleMapsLatitudeDegree rather than GoogleMapsAddress; GPSLng does the
            // same for GoogleMapsLongitudeDegree.
            set { SetProperty(GPSLatProperty, value); OnPropertyChanged("GoogleMapsLatitudeDegree"); }
        }
        
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> GPSLngProperty = RegisterProperty<string>(p => p.GPSLng, BRATEREX.Library.Properties.Resources.ContactAddressPost_GPSLng, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch() { Converter = AvalancheX.Data.DataConverterBase<DecimalDegreeStringConverter, string, string>.Instance }, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert() { Converter = AvalancheX.Data.DataConverterBase<DecimalDegreeStringConverter, string, string>.Instance }, new AvalancheX.Business.FieldManager.PropertyMetadata.Update() { Converter = AvalancheX.Data.DataConverterBase<DecimalDegreeStringConverter, string, string>.Instance }, new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.GPSLNG", IDContactProperty ) });
        public string GPSLng
        {
            get { return ReadProperty(GPSLngProperty); }
            set { SetProperty(GPSLngProperty, value); OnPropertyChanged("GoogleMapsLongitudeDegree"); }
        }

        /// <summary>
        /// Unlike the other text properties, it is registered without a resource display name.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> HouseNumProperty = RegisterProperty<string>(p => p.HouseNum, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.HOUSENUM", IDContactProperty) });
        public string HouseNum
        {
            get { return ReadProperty(HouseNumProperty); }
            set { SetProperty(HouseNumProperty, value); OnPropertyChanged("GoogleMapsAddress"); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> DistrictProperty = RegisterProperty<string>(p => p.District, BRATEREX.Library.Properties.Resources.ContactCompany_District, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.DISTRICT", IDContactProperty) });
        public string District
        {
            get { return ReadProperty(DistrictProperty); }
            set { SetProperty(DistrictProperty, value); OnPropertyChanged("GoogleMapsAddress"); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry, BRATEREX.Library.Properties.Resources.ContactCompany_IDCountry, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("CONTACT.IDCOUNTRY", IDContactProperty) });
        public int IDCountry
        {
            get { return ReadProperty(IDCountryProperty); }
            set { SetProperty(IDCountryProperty, value); OnPropertyChanged("GoogleMapsAddress"); }
        }

        /// <summary>
        /// Child object with no public setter. In this class it is assigned through LoadProperty in
        /// the Create and Fetch paths, and IsReadOnly, OnPropertyChanged and Update use it
        /// directly.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<ContactRegion> ContactRegionProperty = RegisterProperty<ContactRegion>(p => p.ContactRegion);
        public ContactRegion ContactRegion
        {
            get { return ReadProperty(ContactRegionProperty); }
        }

        public override bool IsReadOnly
        {
            get { return base.IsReadOnly; }
            // Keeps the region's read-only flag in step with this object. It copies the value
            // IsReadOnly reports after the base assignment, not the incoming value itself.
            set { base.IsReadOnly = value; ContactRegion.IsReadOnly = IsReadOnly; }
        }
        #endregion
        #region Overrides
        public LogType LogType => LogType.Chargeable;

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // When a notification for IDCountry or ZIP arrives, the new pair is copied into
            // ContactRegion. If the region then reports a non-empty city that differs, City is
            // overwritten with it. For example, a new ZIP is set on ContactRegion.ZIPCode; if the
            // region's City is then a different non-empty name, City takes that name. LoadProperty
            // is used instead of the City setter, so this overwrite does not raise the
            // GoogleMapsAddress notification.
            if (propertyName == "IDCountry" || propertyName == "ZIP")
            {
                ContactRegion.IDCountry = IDCountry;
                ContactRegion.ZIPCode = ZIP;
                
                if (!string.IsNullOrEmpty(ContactRegion.City) && City != ContactRegion.City)
                    LoadProperty(CityProperty, ContactRegion.City);
            }
        }
        /// <summary>
        /// Length caps are 200 for alternate name, street, city and district, 50 for house number
        /// and coordinates, and 5 for ZIP. Each GPS property carries two rules with trailing values
        /// 0 and 1, giving the length check the lower value and the decimal-format check the higher
        /// one.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(AltNameProperty, 200));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(StreetProperty, 200));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(CityProperty, 200));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(ZIPProperty, 5));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(GPSLatProperty, 50), 0);
            ValidationRules.AddRule(DecimalDegreeStringFormat, new RuleArgs(GPSLatProperty), 1);
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(GPSLngProperty, 50), 0);
            ValidationRules.AddRule(DecimalDegreeStringFormat, new RuleArgs(GPSLngProperty), 1);
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(HouseNumProperty, 50));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(DistrictProperty, 200));
            // Registered alongside the 5-character cap, so a Czech ZIP must pass both checks.
            ValidationRules.AddRule(ZipFormat, new RuleArgs(ZIPProperty));

            // ZipFormat reads IDCountry, so a country change has to re-run the ZIP rules. A
            // postcode valid under one country can become invalid under the Czech Republic, or the
            // other way round.
            ValidationRules.AddDependentProperty(IDCountryProperty, ZIPProperty, true);
        }

        /// <summary>
        /// Wraps the library length rule so that SuppressValidation can skip it. When validation is
        /// not suppressed, the result is exactly what CommonRules.StringMaxLength returns.
        /// </summary>
        private static AvalancheX.Validation.RuleResult StringMaxLength(object target, AvalancheX.Validation.RuleArgs e)
        {
            var address = target as ContactAddressPost;
            if (address._suppressValidation)
                return true;

            return AvalancheX.Validation.CommonRules.StringMaxLength(target, e);
        }

        /// <summary>
        /// Returns success when validation is suppressed or the country is not 53. Only for the
        /// Czech country is the regular-expression rule run, and it uses its own newly built args
        /// rather than e.
        /// </summary>
        private static AvalancheX.Validation.RuleResult ZipFormat(object target, AvalancheX.Validation.RuleArgs e)
        {

            var address = target as ContactAddressPost;
            if (address._suppressValidation)
                return true;

            if (address.IDCountry == CountryIDCzechRepublic)
            {
                // Only Czech addresses get a pattern check. NullResultOptions.RuleFalse makes an
                // empty postcode fail for the Czech Republic, while other countries accept any
                // postcode up to 5 characters.
                var args = new RegExRuleArgs(ZIPProperty, RegExPatterns.ContactZipGermany, RegExRuleArgs.NullResultOptions.RuleFalse);
                return AvalancheX.Validation.CommonRules.RegExMatch(target, args);
            }

            return true;
        }

        /// <summary>
        /// Reads the property named by the rule args. Null, empty, or any text that
        /// decimal.TryParse accepts passes. Example: "50.0875" passes under a culture that uses '.'
        /// as its decimal separator, while "50°05'" fails. The parse uses the current culture, so
        /// the accepted separator depends on it. This rule does not consult _suppressValidation.
        /// </summary>
        private static AvalancheX.Validation.RuleResult DecimalDegreeStringFormat(object target, AvalancheX.Validation.RuleArgs e)
        {
            string val = (string)((ContactAddressPost)target).ReadProperty(e.PropertyInfo);
            if (string.IsNullOrEmpty(val) || decimal.TryParse(val, out _))
                return AvalancheX.Validation.RuleResult.Success;

            // The failure text reuses the library's RegExMatchRule message, filled with the
            // property's friendly name.
            return AvalancheX.Validation.RuleResult.Failure(string.Format(AvalancheX.Properties.Resources.RegExMatchRule, e.PropertyFriendlyName));
        }
        #endregion
        #region Factory Methods
        /// <summary>
        /// On the server the object is built here and Create() runs in place. Elsewhere the work is
        /// handed to DataPortal.Create, and DataPortalCreate maps a null criteria to the same
        /// Create().
        /// </summary>
        public static ContactAddressPost New()
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var newObj = new ContactAddressPost();
                newObj.Create();
                return newObj;
            }
            else
            {
                return DataPortal.Create<ContactAddressPost>();
            }
        }

        /// <summary>
        /// Same split, but passing CreateCriteria so the given country replaces the Czech default.
        /// Passing int.MinValue keeps the default.
        /// </summary>
        public static ContactAddressPost New(int idCountry)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var newObj = new ContactAddressPost();
                newObj.Create(new CreateCriteria(idCountry));
                return newObj;
            }
            else
            {
                return DataPortal.Create<ContactAddressPost>(new CreateCriteria(idCountry));
            }
        }

        /// <summary>
        /// Creates an address for idContact that is prefilled from the parent contact's stored
        /// address, via ParentBasedCriteria.
        /// </summary>
        public static ContactAddressPost New(int idContact, int idContactParent)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var newObj = new ContactAddressPost();
                newObj.Create(new ParentBasedCriteria(idContact, idContactParent));
                return newObj;
            }
            else
            {
                return DataPortal.Create<ContactAddressPost>(new ParentBasedCriteria(idContact, idContactParent));
            }
        }

        public static ContactAddressPost NewAndClean()
        {
            // MarkClean after creation clears the dirty state left by the defaults, so Update's
            // IsDirty check can skip saving an untouched object.
            var retVal = New();
            retVal.MarkClean();
            return retVal;
        }

        /// <summary>
        /// Public entry that wraps the ID in FetchCriteria. The private overload then fetches
        /// directly on the server, or through DataPortal.Fetch elsewhere.
        /// </summary>
        public static ContactAddressPost Get(int idContact)
        {
            return Get(new FetchCriteria(idContact));
        }

        private static ContactAddressPost Get(FetchCriteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var retVal = new ContactAddressPost();
                retVal.Fetch(criteria);
                return retVal;
            }
            else
            {
                return DataPortal.Fetch<ContactAddressPost>(criteria);
            }
        }
        #endregion

        /// <summary>
        /// Protected, so instances come from the factories or from DataPortal. The second
        /// constructor supports serialization of this Serializable type.
        /// </summary>
        protected ContactAddressPost()
        { }
        protected ContactAddressPost(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #region DataPortal
        /// <summary>
        /// Defaults the country to 53 and creates a region for the current IDContact, which nothing
        /// in this method sets first. It then runs all rules, so broken rules such as an empty
        /// Czech ZIP show at once.
        /// </summary>
        protected void Create()
        {
            LoadProperty(IDCountryProperty, CountryIDCzechRepublic);
            LoadProperty(ContactRegionProperty, ContactRegion.New(IDContact));
            ValidationRules.CheckRules();
        }

        protected void Create(CreateCriteria criteria)
        {
            // The base Create sets the Czech Republic default and a new region before the criteria
            // country overrides it.
            Create();

            // int.MinValue means "no country given", so the Czech Republic default from Create()
            // stays in place.
            if (criteria.IDCountry != int.MinValue)
                LoadProperty(IDCountryProperty, criteria.IDCountry);
            // Rules run again because the country may have changed since Create() checked them,
            // and the country changes what ZipFormat accepts.
            ValidationRules.CheckRules();
        }

        [Serializable]
        protected sealed class CreateCriteria : AvalancheX.CriteriaBase<CreateCriteria>
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
            /// <summary>
            /// Set only through the constructor, since the setter is private.
            /// </summary>
            public int IDCountry { get { return base.ReadProperty(IDCountryProperty); } private set { base.LoadProperty(IDCountryProperty, value); } }

            public CreateCriteria(int idCountry)
            {
                IDCountry = idCountry;
            }

            private CreateCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Loads the parent contact's stored address into this object, then gives it a new region
        /// linked to both contacts. IDContact is loaded first, and the region is created after the
        /// fetch using that IDContact. MarkClean makes the copied values count as unchanged.
        /// </summary>
        protected virtual void Create(ParentBasedCriteria criteria)
        {
            LoadProperty(IDContactProperty, criteria.IDContact);
            Fetch(criteria.IDContactParent);
            LoadProperty(ContactRegionProperty, ContactRegion.New(IDContact, criteria.IDContactParent));
            MarkClean();
        }

        [Serializable]
        protected sealed class ParentBasedCriteria : AvalancheX.CriteriaBase<ParentBasedCriteria>
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact { get { return base.ReadProperty(IDContactProperty); } private set { base.LoadProperty(IDContactProperty, value); } }

            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactParentProperty = RegisterProperty<int>(p => p.IDContactParent);
            public int IDContactParent { get { return base.ReadProperty(IDContactParentProperty); } private set { base.LoadProperty(IDContactParentProperty, value); } }

            public ParentBasedCriteria(int idContact, int idContactParent)
            {
                IDContact = idContact;
                IDContactParent = idContactParent;
            }

            private ParentBasedCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Loads the key, fills the address columns through the stored procedure, and loads the
        /// region for the same contact. MarkOld then marks the object as existing, so a later save
        /// takes the update path.
        /// </summary>
        protected void Fetch(FetchCriteria criteria)
        {
            LoadProperty(IDContactProperty, criteria.IDContact);
            Fetch(IDContact);
            LoadProperty(ContactRegionProperty, ContactRegion.Get(IDContact));
            MarkOld();
        }


        /// <summary>
        /// Shared by Fetch and the parent-based Create. It runs pContactAddressPost_S with the
        /// given contact ID as its only parameter and loads the result through TryFetch.
        /// </summary>
        private void Fetch(int idContact)
        {
            DataMap parameters = new DataMap
                                     {
                                         {"IDContact", idContact}
                                     };
            TryFetch("pContactAddressPost_S", parameters);
        }

        [Serializable]
        public sealed class FetchCriteria : AvalancheX.CriteriaBase<FetchCriteria>
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact { get { return base.ReadProperty(IDContactProperty); } private set { base.LoadProperty(IDContactProperty, value); } }

            public FetchCriteria(int idContact)
            {
                IDContact = idContact;
            }

            private FetchCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Nothing is written when neither this object nor its children are dirty. The address row
        /// is written only when this object's own fields changed. Past the first check, the region
        /// is always saved, after its IDContact has been aligned with this address's, which matters
        /// for addresses created from a parent.
        /// </summary>
        public void Update()
        {
            if (!IsDirty)
                return;

            if (IsSelfDirty)
            {
                Update("pContactAddressPost_IU");
            }

            if (!ContactRegion.IDContact.Equals(IDContact))
                ContactRegion.IDContact = IDContact;
            ContactRegion.Update();

            MarkOld();
        }

        internal void DeleteSelf()
        {
        }

        /// <summary>
        /// Dispatches on the criteria type, and a null criteria selects the default Czech create.
        /// Any other unrecognized type falls through without creating anything.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            if (criteria == null)
                Create();
            else if (criteria is CreateCriteria createCriteria)
                Create(createCriteria);
            else if (criteria is ParentBasedCriteria parentBasedCriteria)
                Create(parentBasedCriteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            // The cast throws InvalidCastException for anything other than FetchCriteria.
            Fetch((FetchCriteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Complete runs only after Update returns, so if Update throws, the scope is disposed
            // without being completed.
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        protected override void DataPortalDeleteSelf()
        {
            // Same transaction pattern as DataPortalUpdate, here wrapped around DeleteSelf.
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                scope.Complete();
            }
        }
        #endregion
    }
}
