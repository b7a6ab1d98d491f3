/*
 * Models a vehicle as a contact business object whose fields are declared as registered property
 * infos and read and written through ReadProperty, SetProperty and LoadProperty. Static factories
 * build or fetch instances, either locally when running on the client or through the data portal,
 * which calls back into DataPortalCreate, DataPortalFetch and DataPortalUpdate. Create and Fetch
 * must load IDRegistrationCountry before building the empty register object from it. The register
 * object supplies the find and overwrite operations that the vehicle forwards to. The related text
 * collection is loaded lazily and is saved only if it was ever loaded.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Threading.Tasks;
using VELVITO.Library.Core;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public class ContactVehicle : Core.Contact
    {
        #region PropertyInfos

        /// <summary>
        /// Each registration ties a property to its getter lambda and to a resource string used as
        /// its display name; the same pattern repeats for every field below.
        /// </summary>
        protected static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => ((ContactVehicle)p).SPZ, () => BRATEREX.Library.Properties.Resources.ContactVehicle_SPZ);
        protected static readonly IPropertyInfo<string> VINProperty = RegisterProperty<string>(p => ((ContactVehicle)p).VIN, () => BRATEREX.Library.Properties.Resources.ContactVehicle_VIN);
        protected static readonly IPropertyInfo<int> IDVehicleKindProperty = RegisterProperty<int>(p => ((ContactVehicle)p).IDVehicleKind, () => BRATEREX.Library.Properties.Resources.ContactVehicle_IDVehicleKind);
        protected static readonly IPropertyInfo<int> IDVehicleBrandProperty = RegisterProperty<int>(p => ((ContactVehicle)p).IDVehicleBrand, () => BRATEREX.Library.Properties.Resources.ContactVehicle_IDVehicleBrand);
        protected static readonly IPropertyInfo<string> BrandNameProperty = RegisterProperty<string>(p => ((ContactVehicle)p).BrandName, () => BRATEREX.Library.Properties.Resources.ContactVehicle_BrandName);
        protected static readonly IPropertyInfo<int> IDVehicleModelSerieProperty = RegisterProperty<int>(p => ((ContactVehicle)p).IDVehicleModelSerie, () => BRATEREX.Library.Properties.Resources.ContactVehicle_IDVehicleModelSerie);
        protected static readonly IPropertyInfo<string> ModelSerieNameProperty = RegisterProperty<string>(p => ((ContactVehicle)p).ModelSerieName, () => BRATEREX.Library.Properties.Resources.ContactVehicle_ModelSerieName);
        protected static readonly IPropertyInfo<int> IDVehicleModelProperty = RegisterProperty<int>(p => ((ContactVehicle)p).IDVehicleModel, () => BRATEREX.Library.Properties.Resources.ContactVehicle_IDVehicleModel);
        protected static readonly IPropertyInfo<string> ModelProperty = RegisterProperty<string>(p => ((ContactVehicle)p).Model, () => BRATEREX.Library.Properties.Resources.ContactVehicle_ModelName);
        protected static readonly IPropertyInfo<int> ManufactureYearProperty = RegisterProperty<int>(p => ((ContactVehicle)p).ManufactureYear, () => BRATEREX.Library.Properties.Resources.ContactVehicle_ManufactureYear);
        protected static readonly IPropertyInfo<DateTime> DateRegistrationProperty = RegisterProperty<DateTime>(p => ((ContactVehicle)p).DateRegistration, () => BRATEREX.Library.Properties.Resources.ContactVehicle_DateRegistration);
        protected static readonly IPropertyInfo<int> IDVehicleFuelProperty = RegisterProperty<int>(p => ((ContactVehicle)p).IDVehicleFuel, () => BRATEREX.Library.Properties.Resources.ContactVehicle_IDVehicleFuel);
        protected static readonly IPropertyInfo<string> CoolingSystemProperty = RegisterProperty<string>(p => ((ContactVehicle)p).CoolingSystem, () => BRATEREX.Library.Properties.Resources.ContactVehicle_CoolingSystem);
        protected static readonly IPropertyInfo<string> ColorProperty = RegisterProperty<string>(p => ((ContactVehicle)p).Color, () => BRATEREX.Library.Properties.Resources.ContactVehicle_Color);
        protected static readonly IPropertyInfo<int> KMStateProperty = RegisterProperty<int>(p => ((ContactVehicle)p).KMState, () => BRATEREX.Library.Properties.Resources.ContactVehicle_KMState);
        protected static readonly IPropertyInfo<DateTime> KMStateDateProperty = RegisterProperty<DateTime>(p => ((ContactVehicle)p).KMStateDate, () => BRATEREX.Library.Properties.Resources.ContactVehicle_KMStateDate);
        protected static readonly IPropertyInfo<DateTime> EmissionDateProperty = RegisterProperty<DateTime>(p => ((ContactVehicle)p).EmissionDate, () => BRATEREX.Library.Properties.Resources.ContactVehicle_EmissionDate);
        protected static readonly IPropertyInfo<DateTime> STKDateProperty = RegisterProperty<DateTime>(p => ((ContactVehicle)p).STKDate, () => BRATEREX.Library.Properties.Resources.ContactVehicle_STKDate);
        protected static readonly IPropertyInfo<DateTime> OilReplacementDateProperty = RegisterProperty<DateTime>(p => ((ContactVehicle)p).OilReplacementDate, () => BRATEREX.Library.Properties.Resources.ContactVehicle_OilReplacementDate);
        protected static readonly IPropertyInfo<string> EngineNumProperty = RegisterProperty<string>(p => ((ContactVehicle)p).EngineNum, () => BRATEREX.Library.Properties.Resources.ContactVehicle_EngineNum);
        protected static readonly IPropertyInfo<string> EngineTypeProperty = RegisterProperty<string>(p => ((ContactVehicle)p).EngineType, () => BRATEREX.Library.Properties.Resources.ContactVehicle_EngineType);
        protected static readonly IPropertyInfo<int> EngineStrokeVolumeProperty = RegisterProperty<int>(p => ((ContactVehicle)p).EngineStrokeVolume, () => BRATEREX.Library.Properties.Resources.ContactVehicle_EngineStrokeVolume);
        protected static readonly IPropertyInfo<int> EngineMaxPowerProperty = RegisterProperty<int>(p => ((ContactVehicle)p).EngineMaxPower, () => BRATEREX.Library.Properties.Resources.ContactVehicle_EngineMaxPower);
        protected static readonly IPropertyInfo<int> IDVehicleBodyworkProperty = RegisterProperty<int>(p => ((ContactVehicle)p).IDVehicleBodywork, () => BRATEREX.Library.Properties.Resources.ContactVehicle_IDVehicleBodywork);
        protected static readonly IPropertyInfo<int> IDRegistrationCountryProperty = RegisterProperty<int>(p => ((ContactVehicle)p).IDRegistrationCountry, () => BRATEREX.Library.Properties.Resources.ContactVehicle_IDRegistrationCountry);
        protected static readonly IPropertyInfo<decimal> TyreRimDimensionSummerProperty = RegisterProperty<decimal>(p => ((ContactVehicle)p).TyreRimDimensionSummer, () => BRATEREX.Library.Properties.Resources.ContactVehicle_TyreRimDimensionSummer);
        protected static readonly IPropertyInfo<decimal> TyreRimDimensionWinterProperty = RegisterProperty<decimal>(p => ((ContactVehicle)p).TyreRimDimensionWinter, () => BRATEREX.Library.Properties.Resources.ContactVehicle_TyreRimDimensionWinter);
        /// <summary>
        /// Registered without a display-name lambda, unlike the plain data fields above.
        /// </summary>
        protected static readonly IPropertyInfo<ContactTextCollection> ContactTextCollectionProperty = RegisterProperty<ContactTextCollection>(p => ((ContactVehicle)p).ContactTextCollection);

        /// <summary>
        /// Carries TrackStatus metadata with three flags, unlike the other registrations here; it
        /// holds the register-lookup object that Create and Fetch set to an empty instance.
        /// </summary>
        protected static readonly IPropertyInfo<ContactVehicleRegister> ContactVehicleRegisterProperty = RegisterProperty<ContactVehicleRegister>(c => ((ContactVehicle)c).ContactVehicleRegister, 
            new PropertyMetadata.TrackStatus(false, false, true));

        #endregion

        #region Properties

        public string SPZ
        {
            get { return ReadProperty(SPZProperty); }
            // Writing SPZ also writes the inherited Name, so the contact's name always follows SPZ
            // when it is set through this setter.
            set
            {
                SetProperty<string>(SPZProperty, value);
                SetProperty<string>(NameProperty, value);
            }
        }

        public string VIN
        {
            get { return ReadProperty(VINProperty); }
            set { SetProperty<string>(VINProperty, value); }
        }

        public int IDVehicleKind
        {
            get { return ReadProperty(IDVehicleKindProperty); }
            set { SetProperty<int>(IDVehicleKindProperty, value); }
        }

        public int IDVehicleBrand
        {
            get { return ReadProperty(IDVehicleBrandProperty); }
            set { SetProperty<int>(IDVehicleBrandProperty, value); }
        }

        public string BrandName
        {
            get { return ReadProperty(BrandNameProperty); }
            set { SetProperty<string>(BrandNameProperty, value); }
        }

        public int IDVehicleModelSerie
        {
            get { return ReadProperty(IDVehicleModelSerieProperty); }
            set { SetProperty<int>(IDVehicleModelSerieProperty, value); }
        }

        public string ModelSerieName
        {
            get { return ReadProperty(ModelSerieNameProperty); }
            set { SetProperty<string>(ModelSerieNameProperty, value); }
        }

        public int IDVehicleModel
        {
            get { return ReadProperty(IDVehicleModelProperty); }
            set { SetProperty<int>(IDVehicleModelProperty, value); }
        }

        public string Model
        {
            get { return ReadProperty(ModelProperty); }
            set { SetProperty<string>(ModelProperty, value); }
        }

        public int ManufactureYear
        {
            get { return ReadProperty(ManufactureYearProperty); }
            set { SetProperty<int>(ManufactureYearProperty, value); }
        }

        public DateTime DateRegistration
        {
            get { return ReadProperty(DateRegistrationProperty); }
            set { SetProperty<DateTime>(DateRegistrationProperty, value); }
        }

        public int IDVehicleFuel
        {
            get { return ReadProperty(IDVehicleFuelProperty); }
            set { SetProperty<int>(IDVehicleFuelProperty, value); }
        }

        public string CoolingSystem
        {
            get { return ReadProperty(CoolingSystemProperty); }
            set { SetProperty<string>(CoolingSystemProperty, value); }
        }

        public string Color
        {
            get { return ReadProperty(ColorProperty); }
            set { SetProperty<string>(ColorProperty, value); }
        }

        public int KMState
        {
            get { return ReadProperty(KMStateProperty); }
            set { SetProperty<int>(KMStateProperty, value); }
        }

        public DateTime KMStateDate
        {
            get { return ReadProperty(KMStateDateProperty); }
            set { SetProperty<DateTime>(KMStateDateProperty, value); }
        }

        public DateTime EmissionDate
        {
            get { return ReadProperty(EmissionDateProperty); }
            set { SetProperty<DateTime>(EmissionDateProperty, value); }
        }

        public DateTime STKDate
        {
            get { return ReadProperty(STKDateProperty); }
            set { SetProperty<DateTime>(STKDateProperty, value); }
        }

        public DateTime OilReplacementDate
        {
            get { return ReadProperty(OilReplacementDateProperty); }
            set { SetProperty<DateTime>(OilReplacementDateProperty, value); }
        }

        public string EngineNum
        {
            get { return ReadProperty(EngineNumProperty); }
            set { SetProperty<string>(EngineNumProperty, value); }
        }

        public string EngineType
        {
            get { return ReadProperty(EngineTypeProperty); }
            set { SetProperty<string>(EngineTypeProperty, value); }
        }

        public int EngineStrokeVolume
        {
            get { return ReadProperty(EngineStrokeVolumeProperty); }
            set { SetProperty<int>(EngineStrokeVolumeProperty, value); }
        }

        public int EngineMaxPower
        {
            get { return ReadProperty(EngineMaxPowerProperty); }
            set { SetProperty<int>(EngineMaxPowerProperty, value); }
        }

        public int IDVehicleBodywork
        {
            get { return ReadProperty(IDVehicleBodyworkProperty); }
            set { SetProperty<int>(IDVehicleBodyworkProperty, value); }
        }

        public int IDRegistrationCountry
        {
            get { return ReadProperty(IDRegistrationCountryProperty); }
            set { SetProperty<int>(IDRegistrationCountryProperty, value); }
        }

        public decimal TyreRimDimensionSummer
        {
            get { return ReadProperty(TyreRimDimensionSummerProperty); }
            set { SetProperty<decimal>(TyreRimDimensionSummerProperty, value); }
        }

        public decimal TyreRimDimensionWinter
        {
            get { return ReadProperty(TyreRimDimensionWinterProperty); }
            set { SetProperty<decimal>(TyreRimDimensionWinterProperty, value); }
        }

        /// <summary>
        /// Read-only; no setter exists, so the collection only enters the field through the loads
        /// below.
        /// </summary>
        public ContactTextCollection ContactTextCollection
        {
            get
            {
                // Lazy load on first read: a synchronous fetch by the current IDContact, which for
                // an unsaved contact is the negative ID assigned in Create.
                if (!FieldManager.FieldHasValue(ContactTextCollectionProperty))
                {
                    LoadProperty(ContactTextCollectionProperty, ContactTextCollection.Get(IDContact));
                }
                return ReadProperty(ContactTextCollectionProperty);
            }
        }

        /// <summary>
        /// Async counterpart of the getter above; callers that must not block use this one, and
        /// after it completes the getter returns the cached field without fetching again.
        /// </summary>
        public async Task<ContactTextCollection> EnsureContactTextCollectionLoadedAsync()
        {
            if (ShouldLoadPropertyAsync(ContactTextCollectionProperty))
            {
                // BusyBlock stays held for the whole fetch and is disposed when the using block
                // ends.
                using (BusyBlock)
                {
                    LoadProperty(ContactTextCollectionProperty, await Core.ContactTextCollection.GetAsync(IDContact));
                    // LoadProperty alone does not announce the change, so the notification is
                    // raised here for bindings that already read the property.
                    OnPropertyChanged(ContactTextCollectionProperty);
                }
            }
            return ReadProperty(ContactTextCollectionProperty);
        }

        public ContactVehicleRegister ContactVehicleRegister
        {
            get { return ReadProperty(ContactVehicleRegisterProperty); }
        }

        /// <summary>
        /// Indicates whether the vehicle's STK (inspection) has expired.
        /// </summary>
        public bool IsSTKExpired
        {
            // Compares dates only: a STKDate with a time of day still counts from the start of
            // that day, and on that day itself the result is already true because the test is >=.
            get
            {
                // DateTime.MinValue is the unset value, so a vehicle with no STKDate is never
                // reported as expired.
                if (STKDate != DateTime.MinValue)
                {
                    return DateTime.Today >= STKDate.Date;
                }
                return false;
            }
        }

        #endregion

        #region Rules
        /// <summary>
        /// Clears dependent selections in a chain: a new brand clears the model series, and if that
        /// reset raises its own notification back through here, the model is cleared as well.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base notification runs first, so listeners see the changed property before any
            // dependent value is reset.
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(IDVehicleBrand):
                    // int.MinValue is written as the cleared ID.
                    IDVehicleModelSerie = int.MinValue;
                    break;
                case nameof(IDVehicleModelSerie):
                    IDVehicleModel = int.MinValue;
                    break;
                case nameof(STKDate):
                    // IsSTKExpired is computed and has no setter, so its change must be announced
                    // by hand whenever STKDate changes.
                    OnPropertyChanged(nameof(IsSTKExpired));
                    break;
            }
        }

        /// <summary>
        /// The null-conditional with ?? false makes this return false when no register object is
        /// held, for example on an instance from Empty, which never runs Create.
        /// </summary>
        public bool CanFindRegister()
        {
            return ContactVehicleRegister?.CanFindRegister() ?? false;
        }

        /// <summary>
        /// Replaces the held register object with the lookup result, compares values only when the
        /// lookup succeeded, then notifies bindings and returns that same success flag.
        /// </summary>
        public bool FindRegister()
        {
            // FindRegister receives this vehicle, so the lookup can work from the vehicle's
            // current field values.
            LoadProperty(ContactVehicleRegisterProperty, ContactVehicleRegister.FindRegister(this));

            if (ContactVehicleRegister.SuccesfullyLoaded)
            {
                ContactVehicleRegister.CompareRegisterValues();
            }

            // Raised on both success and failure, because the register object is replaced either
            // way.
            OnPropertyChanged(nameof(ContactVehicleRegister));

            return ContactVehicleRegister.SuccesfullyLoaded;
        }

        /// <summary>
        /// Same steps as FindRegister, with the lookup awaited; the compare and the notification
        /// run after the await resumes.
        /// </summary>
        public async Task<bool> FindRegisterAsync()
        {
            LoadProperty(ContactVehicleRegisterProperty, await ContactVehicleRegister.FindRegisterAsync(this));

            if (ContactVehicleRegister.SuccesfullyLoaded)
            {
                ContactVehicleRegister.CompareRegisterValues();
            }

            OnPropertyChanged(nameof(ContactVehicleRegister));

            return ContactVehicleRegister.SuccesfullyLoaded;
        }

        /// <summary>
        /// Same null guard as CanFindRegister; callers should check this before calling
        /// OverwriteByRegister, which has no guard.
        /// </summary>
        public bool CanOverwriteByRegister()
        {
            return ContactVehicleRegister?.CanOverwriteByRegister() ?? false;
        }

        public void OverwriteByRegister()
        {
            ContactVehicleRegister.OverwriteByRegister();
        }

        /// <summary>
        /// Same null guard, for the data-only overwrite below.
        /// </summary>
        public bool CanOverwriteDataByRegister()
        {
            return ContactVehicleRegister?.CanOverwriteDataByRegister() ?? false;
        }

        public void OverwriteDataByRegister()
        {
            ContactVehicleRegister.OverwriteDataByRegister();
        }

        /// <summary>
        /// SPZ is required, 5 to 8 characters long, and may contain only uppercase A–Z and digits:
        /// "AB123CD" passes, "ab12" fails both the minimum length and the pattern, and "ABC-1234"
        /// fails on the hyphen.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(SPZProperty), 0);
            ValidationRules.AddRule(CommonRules.StringMinLength, new CommonRules.MinLengthRuleArgs(SPZProperty, 5), 1);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(SPZProperty, 8), 2);
            ValidationRules.AddRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs(SPZProperty, @"^[A-Z0-9]+$"), 3);
            // IDVehicleKind is required; Create loads it with a default so a new vehicle starts
            // with a value.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDVehicleKindProperty), 0);
            // Both tyre rim dimensions must be at least 0.
            ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>(TyreRimDimensionSummerProperty, 0), 0);
            ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>(TyreRimDimensionWinterProperty, 0), 0);
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Create a new empty <see cref="ContactVehicle"/>.
        /// </summary>
        public static ContactVehicle Empty()
        {
            // No Create call is made, so IDContact, the defaults and the register object stay
            // unset; IsReadOnly marks the instance as read-only.
            var empty = new ContactVehicle();
            empty.IsReadOnly = true;
            return empty;
        }

        /// <summary>
        /// Returns new volume of type <see cref="ContactVehicle"/>
        /// </summary>       
        public static ContactVehicle New()
        {
            // On the client the object is built and initialised in-process; anywhere else the data
            // portal creates it, and that path also ends in Create through DataPortalCreate.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new ContactVehicle();
                result.Create();
                return result;
            }
            else
            {
                return DataPortal.Create<ContactVehicle>();
            }
        }

        /// <summary>
        /// Volanie z volajúcej metódy.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactVehicle>> callback, int idContact)
        {
            // Async fetch through the data portal; the result or error is delivered to the
            // callback rather than returned.
            DataPortal.BeginFetch<ContactVehicle>(new Core.Contact.Criteria(idContact), callback);
        }

        /// <summary>
        /// Synchronous method for getting a volume
        /// </summary>
        public static ContactVehicle Get(int idContact)
        {
            return Get(new Core.Contact.Criteria(idContact));
        }

        private static ContactVehicle Get(Core.Contact.Criteria criteria)
        {
            // Same client or data-portal split as New; both paths end in Fetch with the same
            // criteria.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new ContactVehicle();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<ContactVehicle>(criteria);
            }
        }

        /// <summary>
        /// Asynchronous method for getting a volume
        /// </summary>
        public static Task<ContactVehicle> GetAsync(int idContact)
        {
            // Always goes through the data portal, whatever the execution location, unlike the
            // synchronous Get.
            return DataPortal.FetchAsync<ContactVehicle>(new Core.Contact.Criteria(idContact));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected, so outside code obtains instances only through the factory methods.
        /// </summary>
        protected ContactVehicle() : base()
        {
            //empty
        }

        /// <summary>
        /// It is required for proper deserialization of the object
        /// </summary>
        protected ContactVehicle(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            //empty
        }


        #endregion

        #region Data Access
        protected virtual void Create()
        {
            // The owner's contact details are read first because the default registration country
            // comes from them.
            var ownerDetail = ContactInfo.Get(ApplicationContext.User.Identity.IDOwner);

            // Prefix decrement on the shared static counter: if it stands at 0, the first new
            // vehicle gets -1 and the next one -2, so unsaved contacts never share an ID.
            LoadProperty(Core.Contact.IDContactProperty, --Core.Contact._lastNewIDContact); //negatívne identifikátory pre nové nezapísané prvky
            LoadProperty(Core.Contact.IDObjectTypeProperty, 1200);
            LoadProperty(Core.Contact.IDStateProperty, (int)ContactStates.Registered);
            LoadProperty(IDVehicleKindProperty, 100);
            LoadProperty(IDRegistrationCountryProperty, ownerDetail.IDCountry);
            // Must follow the country load on the previous line, because the empty register object
            // is built from IDRegistrationCountry.
            LoadProperty(ContactVehicleRegisterProperty, ContactVehicleRegister.Empty(IDRegistrationCountry));
            // Rules run immediately so a new vehicle already shows its broken rules, such as the
            // missing SPZ.
            ValidationRules.CheckRules();
        }

        protected virtual void Fetch(Core.Contact.Criteria criteria)
        {
            // Loads the fields from the "pContactVehicle_S" stored procedure, using the criteria's
            // contact ID.
            Fetch("pContactVehicle_S", criteria, -1);
            // The register object is built from the fetched country, so this must come after the
            // fetch; an earlier lookup result is not kept.
            LoadProperty(ContactVehicleRegisterProperty, ContactVehicleRegister.Empty(IDRegistrationCountry));
            // Marks the fetched object as not new and not dirty, so an unchanged vehicle is
            // skipped by Update.
            MarkOld();
        }

        public override void Update()
        {
            // Nothing changed on the vehicle or its children, so the write and the child save are
            // both skipped.
            if (!IsDirty)
            {
                return;
            }

            // The vehicle row is written only when its own fields changed; a change only in the
            // text collection skips straight to the child save.
            if (IsSelfDirty)
            {
                // Version is declared with an int type so the write can return the new value
                // through this map.
                var dataMap = new DataMap
                {
                    { "IDUser", ApplicationContext.User.Identity.IDUser },
                    { ("Version", typeof(int)), Version }
                };

                // Writes through "pContactVehicle_IU" with the current user and version.
                Update("pContactVehicle_IU", dataMap, -1, true);
                var o = dataMap["Version"];
                // The version is only taken when the map returns an int, so a missing or null
                // output leaves the previous version in place.
                if (o is int)
                {
                    LoadProperty(VersionProperty, (int)o);
                }
            }

            // The text collection is saved only if it was ever loaded; FieldHasValue is checked
            // instead of the property, because the property getter would trigger a fetch.
            if (FieldManager.FieldHasValue(ContactTextCollectionProperty))
            {
                // The contact's current ID is copied into the collection before it is saved, so
                // its items are written against the ID the contact holds after the write above.
                this.ContactTextCollection.IDContact = this.IDContact;
                this.ContactTextCollection.Update();
            }

            // After a successful save the object counts as old and clean again.
            MarkOld();
        }

        internal void DeleteSelf()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Data-portal entry point used by New off the client; the criteria are ignored.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            // The data portal passes criteria as object, so anything other than
            // Core.Contact.Criteria causes an InvalidCastException here.
            Fetch((Core.Contact.Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Update runs inside a transaction scope from the service provider, and Complete is
            // called only after Update returns, so an exception leaves the scope uncompleted when
            // it is disposed.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        protected override void DataPortalDeleteSelf()
        {
            // DeleteSelf throws NotSupportedException, so Complete is never reached and the scope
            // is disposed uncompleted.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                scope.Complete();
            }
        }
        #endregion
    }
}
