/*
 * Reads a vehicle's official register record from an external service and lets a user copy
 * selected values into the owning contact vehicle. The object inherits the same vehicle fields as
 * its parent and fills them from the service during Fetch. CompareRegisterValues sets one flag per
 * field wherever the parent differs, and OverwriteByRegister copies the flagged fields. The raw
 * register items are kept in Data, which OverwriteDataByRegister stores as JSON in one of the
 * parent's text entries and the Data getter reads back when no value is loaded. Instances come
 * only from the static factory methods, which fetch either in-process on the server or through the
 * DataPortal.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Security;
using AvalancheX.Transport.Client;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BRATEREX.Library.B2B.RVMDCR;
using BRATEREX.Library.Properties;
using Newtonsoft.Json;

namespace VELVITO.Library.Contact
{
   /// <summary>
   /// Inherits every vehicle field from ContactVehicle, so IDVehicleBrand, Model and the rest hold
   /// register values here, while ContactVehicle (the Parent) holds the values being edited.
   /// </summary>
   [Serializable]
    public sealed class ContactVehicleRegister : ContactVehicle
    {
        #region Properies

        /// <summary>
        /// Set to true only by FetchRVMDCR after the service returned a record, and cleared by
        /// OverwriteDataByRegister once that record has been written into the parent's text. The
        /// private setter means no other code can raise it.
        /// </summary>
        private static IPropertyInfo<bool> CanOverwriteDataProperty = RegisterProperty<bool>(p => ((ContactVehicleRegister)p).CanOverwriteData, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        /// <summary>
        /// True if data can be copied to log data
        /// </summary>
        public bool CanOverwriteData { get { return ReadProperty(CanOverwriteDataProperty); } private set { SetProperty(CanOverwriteDataProperty, value); } }

        /// <summary>
        /// Starts false in every Fetch and becomes true only when the service returned a non-null
        /// record, so false also covers an empty VIN, another country, a null reply and Empty
        /// objects.
        /// </summary>
        private static IPropertyInfo<bool> SuccesfullyLoadedProperty = RegisterProperty<bool>(p => ((ContactVehicleRegister)p).SuccesfullyLoaded, new PropertyMetadata.TrackStatus(false, false, false));
        /// <summary>
        /// True if last loading data was succesfull
        /// </summary>
        public bool SuccesfullyLoaded { get { return ReadProperty(SuccesfullyLoadedProperty); } private set { LoadProperty(SuccesfullyLoadedProperty, value); } }

        /// <summary>
        /// The Data getter loads lazily: if no value is set, LoadData parses the parent's stored
        /// JSON text first. After a Fetch that is not empty, Data already holds either an empty
        /// snapshot or the service snapshot, so that text is not read.
        /// </summary>
        private static IPropertyInfo<ContactVehicleRegisterData> DataProperty = RegisterProperty<ContactVehicleRegisterData>(p => ((ContactVehicleRegister)p).Data, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        /// <summary>
        /// Vehicle register data
        /// </summary>
        public ContactVehicleRegisterData Data { get { if (!FieldManager.FieldHasValue(DataProperty)) LoadData(); return ReadProperty(DataProperty); } private set { SetProperty(DataProperty, value); } }

        /// <summary>
        /// Contact to which this object belongs
        /// </summary>
        public ContactVehicle ContactVehicle { get { return Parent as ContactVehicle; } }


        /// <summary>
        /// True if data for IDVehicleBrand can be copied to current data
        /// </summary>
        public bool IDVehicleBrandOverwrite { get; set; }

        /// <summary>
        /// True if data for BrandName can be copied to current data
        /// </summary>
        public bool BrandNameOverwrite { get; set; }

        /// <summary>
        /// True if data for IDVehicleModelSerie can be copied to current data
        /// </summary>
        public bool IDVehicleModelSerieOverwrite { get; set; }

        /// <summary>
        /// True if data for ModelSerieName can be copied to current data
        /// </summary>
        public bool ModelSerieNameOverwrite { get; set; }

        /// <summary>
        /// True if data for Model can be copied to current data
        /// </summary>
        public bool ModelOverwrite { get; set; }

        /// <summary>
        /// True if data for DateRegistration can be copied to current data
        /// </summary>
        public bool DateRegistrationOverwrite { get; set; }

        /// <summary>
        /// True if data for EngineType can be copied to current data
        /// </summary>
        public bool EngineTypeOverwrite { get; set; }

        /// <summary>
        /// True if data for EngineMaxPower can be copied to current data
        /// </summary>
        public bool EngineMaxPowerOverwrite { get; set; }

        /// <summary>
        /// True if data for EngineStrokeVolume can be copied to current data
        /// </summary>
        public bool EngineStrokeVolumeOverwrite { get; set; }

        /// <summary>
        /// True if data for IDVehicleFuel can be copied to current data
        /// </summary>
        public bool IDVehicleFuelOverwrite { get; set; }

        /// <summary>
        /// True if data for STKDate can be copied to current data
        /// </summary>
        public bool STKDateOverwrite { get; set; }

        /// <summary>
        /// True if data for ManufactureYear can be copied to current data
        /// </summary>
        public bool ManufactureYearOverwrite { get; set; }


        #endregion

        #region Methods

        /// <summary>
        /// Compares current data to data in register
        /// </summary>
        public void CompareRegisterValues()
        {
            // The parent's twelve values are read into locals first and then compared with this
            // object's own register values.
            int idVehicleBrand;
            string brandName;
            int idVehicleModelSerie;
            string modelSerieName;
            string model;
            DateTime dateRegistration;
            string engineType;
            int engineMaxPower;
            int engineStrokeVolume;
            int idVehicleFuel;
            DateTime stkDate;
            int manufactureYear;

            // The parent must exist here; a null parent makes the first property read throw.
            var contactVehicle = ContactVehicle;
            idVehicleBrand = contactVehicle.IDVehicleBrand;
            brandName = contactVehicle.BrandName;
            idVehicleModelSerie = contactVehicle.IDVehicleModelSerie;
            modelSerieName = contactVehicle.ModelSerieName;
            model = contactVehicle.Model;
            dateRegistration = contactVehicle.DateRegistration;
            engineType = contactVehicle.EngineType;
            engineMaxPower = contactVehicle.EngineMaxPower;
            engineStrokeVolume = contactVehicle.EngineStrokeVolume;
            idVehicleFuel = contactVehicle.IDVehicleFuel;
            stkDate = contactVehicle.STKDate;
            manufactureYear = contactVehicle.ManufactureYear;

            // Each flag is true where the parent value differs from the register value. For
            // example, parent EngineMaxPower 85 and register 90 give EngineMaxPowerOverwrite true.
            // String comparison is ordinal and treats null and empty as different. The public
            // setters let a caller switch single fields off before OverwriteByRegister runs.
            IDVehicleBrandOverwrite = idVehicleBrand != IDVehicleBrand;
            BrandNameOverwrite = brandName != BrandName;
            IDVehicleModelSerieOverwrite = idVehicleModelSerie != IDVehicleModelSerie;
            ModelSerieNameOverwrite = modelSerieName != ModelSerieName;
            ModelOverwrite = model != Model;
            DateRegistrationOverwrite = dateRegistration != DateRegistration;
            EngineTypeOverwrite = engineType != EngineType;
            EngineMaxPowerOverwrite = engineMaxPower != EngineMaxPower;
            EngineStrokeVolumeOverwrite = engineStrokeVolume != EngineStrokeVolume;
            IDVehicleFuelOverwrite = idVehicleFuel != IDVehicleFuel;
            STKDateOverwrite = stkDate != STKDate;
            ManufactureYearOverwrite = manufactureYear != ManufactureYear;

            // The flags are plain auto-properties with no change tracking, so each one is raised
            // here by hand so that bound views refresh.
            OnPropertyChanged(nameof(IDVehicleBrandOverwrite));
            OnPropertyChanged(nameof(BrandNameOverwrite));
            OnPropertyChanged(nameof(IDVehicleModelSerieOverwrite));
            OnPropertyChanged(nameof(ModelSerieNameOverwrite));
            OnPropertyChanged(nameof(ModelOverwrite));
            OnPropertyChanged(nameof(DateRegistrationOverwrite));
            OnPropertyChanged(nameof(EngineTypeOverwrite));
            OnPropertyChanged(nameof(EngineMaxPowerOverwrite));
            OnPropertyChanged(nameof(EngineStrokeVolumeOverwrite));
            OnPropertyChanged(nameof(IDVehicleFuelOverwrite));
            OnPropertyChanged(nameof(STKDateOverwrite));
            OnPropertyChanged(nameof(ManufactureYearOverwrite));
        }

        /// <summary>
        /// True if some data overwrite flags are true
        /// </summary>
        public bool CanOverwriteByRegister()
        {
            // Same twelve flags that CompareRegisterValues sets; the order of the OR terms does
            // not affect the result.
            return IDVehicleBrandOverwrite ||
            BrandNameOverwrite ||
            IDVehicleModelSerieOverwrite ||
            ModelSerieNameOverwrite ||
            ModelOverwrite ||
            DateRegistrationOverwrite ||
            EngineTypeOverwrite ||
            IDVehicleFuelOverwrite ||
            STKDateOverwrite ||
            EngineMaxPowerOverwrite ||
            EngineStrokeVolumeOverwrite ||
            ManufactureYearOverwrite;
        }

        /// <summary>
        /// Copy all data with true flag
        /// </summary>
        public void OverwriteByRegister()
        {
            // Only fields whose flag is still true are copied, so a flag the caller cleared after
            // comparing leaves that parent field untouched.
            var contactVehicle = ContactVehicle;

            if (IDVehicleBrandOverwrite)
            {
                contactVehicle.IDVehicleBrand = IDVehicleBrand;
            }

            if (BrandNameOverwrite)
            {
                contactVehicle.BrandName = BrandName;
            }

            if (IDVehicleModelSerieOverwrite)
            {
                contactVehicle.IDVehicleModelSerie = IDVehicleModelSerie;
            }

            if (ModelSerieNameOverwrite)
            {
                contactVehicle.ModelSerieName = ModelSerieName;
            }

            if (ModelOverwrite)
            {
                contactVehicle.Model = Model;
            }

            if (DateRegistrationOverwrite)
            {
                contactVehicle.DateRegistration = DateRegistration;
            }

            if (EngineTypeOverwrite)
            {
                contactVehicle.EngineType = EngineType;
            }

            if (EngineMaxPowerOverwrite)
            {
                contactVehicle.EngineMaxPower = EngineMaxPower;
            }

            if (EngineStrokeVolumeOverwrite)
            {
                contactVehicle.EngineStrokeVolume = EngineStrokeVolume;
            }

            if (IDVehicleFuelOverwrite)
            {
                contactVehicle.IDVehicleFuel = IDVehicleFuel;
            }

            if (STKDateOverwrite)
            {
               contactVehicle.STKDate = STKDate;
            }

            if (ManufactureYearOverwrite)
            {
                contactVehicle.ManufactureYear = ManufactureYear;
            }
                       
            // Recomputes every flag against the updated parent and raises change notifications, so
            // the flags match the parent's new state after the copy.
            CompareRegisterValues();
        }


        /// <summary>
        /// True if data can be copied to log data
        /// </summary>
        public bool CanOverwriteDataByRegister()
        {
            // Exposed as a method that mirrors CanOverwriteByRegister for the data snapshot.
            return CanOverwriteData;
        }

        /// <summary>
        /// Log data as json string
        /// </summary>
        public void OverwriteDataByRegister()
        {
            // First throws if the parent has no text entry of the register-data type; LoadData
            // relies on the same entry existing.
            var contactText = ContactVehicle.ContactTextCollection.First(i => i.IDTextType == Core.Contact.Enum.TextType.ContactTextRegisterData);
            using (var writer = new StringWriter())
            {
                using (var jsonWriter = new JsonTextWriter(writer))
                {                 
                    // Reading Data may trigger LoadData. The default Newtonsoft serializer output
                    // is what LoadData later deserializes back into ContactVehicleRegisterData.
                    JsonSerializer.Create().Serialize(jsonWriter, Data);
                    contactText.Text = writer.ToString();
                    // Cleared only after the text has been assigned, so a serialization failure
                    // leaves the flag set.
                    CanOverwriteData = false;
                }                    
            }
        }


        #endregion


        /// <summary>
        /// True if can try to get register data
        /// </summary>
        public bool CanFindRegister()
        {
            // Mirrors the conditions under which Fetch calls the service (a non-empty VIN and the
            // CzechRepublic country), and adds that a parent exists and is not read-only.
            var contactVehicle = ContactVehicle;
            return contactVehicle != null &&
                !contactVehicle.IsReadOnly &&
                contactVehicle.IDRegistrationCountry == (int)Core.Contact.Enum.VehicleRegistrationCountry.CzechRepublic &&
                !string.IsNullOrEmpty(contactVehicle.VIN);
        }


        /// <summary>
        /// Gets vehicle register
        /// </summary>
        /// <param name="contactVehicle">Contact vehicle</param>
        public static ContactVehicleRegister FindRegister(ContactVehicle contactVehicle)
        {
            // Synchronous lookup keyed by the given vehicle's registration country and VIN; the
            // result is a separate object, and the argument itself is not changed.
            return ContactVehicleRegister.Get(contactVehicle.IDRegistrationCountry, contactVehicle.VIN);
        }


        /// <summary>
        /// Gets vehicle register
        /// </summary>
        /// <param name="contactVehicle">Contact vehicle</param>
        public static Task<ContactVehicleRegister> FindRegisterAsync(ContactVehicle contactVehicle)
        {
            // Asynchronous form of FindRegister with the same key.
            return ContactVehicleRegister.GetAsync(contactVehicle.IDRegistrationCountry, contactVehicle.VIN);
        }


        /// <summary>
        /// Restores Data from the JSON that OverwriteDataByRegister stored in the parent's
        /// register-data text. Empty or null text gives an empty snapshot instead of a
        /// deserialization error.
        /// </summary>
        private void LoadData()
        {
            var data = ContactVehicle.ContactTextCollection.First(i => i.IDTextType == Core.Contact.Enum.TextType.ContactTextRegisterData).Text;
            if (string.IsNullOrEmpty(data))
                Data = ContactVehicleRegisterData.Empty();
            else
            {
                using (var reader = new StringReader(data))
                {
                    using (var jsonReader = new JsonTextReader(reader))
                    {
                        Data = JsonSerializer.Create().Deserialize<ContactVehicleRegisterData>(jsonReader);
                    }                       
                }
            }
        }

        /// <summary>
        /// Gets object with empty data
        /// </summary>
        public static ContactVehicleRegister Empty(int idRegistrationCountry)
        {
            // Uses an empty VIN with fetchEmpty set to true, so Fetch only stores the country and
            // does not preset Data; the Data getter then falls back to LoadData.
            return ContactVehicleRegister.Get(new Criteria(idRegistrationCountry, string.Empty, true));
        }


        #region Factory methods
        /// <summary>
        /// Gets async data from source
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactVehicleRegister>> callback, int idRegistrationCountry, string vin)
        {
            // Callback form: BeginFetch reports the result or error through the callback rather
            // than by a return value.
            var criteria = new Criteria(idRegistrationCountry, vin, false);
            DataPortal.BeginFetch<ContactVehicleRegister>(criteria, callback);
        }


        /// <summary>
        /// Gets data from source
        /// </summary>
        public static ContactVehicleRegister Get(int idRegistrationCountry, string vin)
        {
            return Get(new Criteria(idRegistrationCountry, vin, false));
        }


        /// <summary>
        /// On the server the object is built and fetched directly in this process. Elsewhere
        /// DataPortal.Fetch moves the criteria across, where DataPortalFetch passes it on to Fetch.
        /// </summary>
        private static ContactVehicleRegister Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var ContactVehicle = new ContactVehicleRegister();
                ContactVehicle.Fetch(criteria);
                return ContactVehicle;
            }
            else
                return DataPortal.Fetch<ContactVehicleRegister>(criteria);
        }

        /// <summary>
        /// Gets data from source
        /// </summary>
        public static Task<ContactVehicleRegister> GetAsync(int idRegistrationCountry, string vin)
        {
            return GetAsync(new Criteria(idRegistrationCountry, vin, false));
        }


        /// <summary>
        /// Same split as the synchronous Get. On the server the fetch, including the blocking
        /// service call, runs on a thread-pool task.
        /// </summary>
        private static Task<ContactVehicleRegister> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return Task.Run(() =>
                {
                    var ContactVehicle = new ContactVehicleRegister();
                    ContactVehicle.Fetch(criteria);
                    return ContactVehicle;
                });
            }
            else
                return DataPortal.FetchAsync<ContactVehicleRegister>(criteria);
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Carries the fetch key across the data portal: country, VIN and whether to skip loading
        /// data altogether.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDRegistrationCountryProperty = RegisterProperty<int>(p => p.IDRegistrationCountry);
            /// <summary>
            /// Vehicle registration country identificator
            /// </summary>
            public int IDRegistrationCountry { get { return ReadProperty(IDRegistrationCountryProperty); } private set { LoadProperty(IDRegistrationCountryProperty, value); } }

            private static IPropertyInfo<string> VINProperty = RegisterProperty<string>(p => p.VIN);
            /// <summary>
            /// Vehicle vin
            /// </summary>
            public string VIN { get { return ReadProperty(VINProperty); } private set { LoadProperty(VINProperty, value); } }

            private static IPropertyInfo<bool> FetchEmptyProperty = RegisterProperty<bool>(p => p.FetchEmpty);
            /// <summary>
            /// True if fetch empty data
            /// </summary>
            public bool FetchEmpty { get { return ReadProperty(FetchEmptyProperty); } private set { LoadProperty(FetchEmptyProperty, value); } }

            public Criteria(int idRegistrationCountry, string vin, bool fetchEmpty)
            {
                IDRegistrationCountry = idRegistrationCountry;
                VIN = vin;
                FetchEmpty = fetchEmpty;
            }

            #region Serialization

            /// <summary>
            /// Needed to rebuild the criteria when it is deserialized on the other side of the
            /// portal.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
            #endregion
        }

        /// <summary>
        /// Private so that instances come only from the factory methods and the data portal.
        /// </summary>
        private ContactVehicleRegister()
        { }


        /// <summary>
        /// Deserialization constructor used when the object travels back from the data portal.
        /// </summary>
        private ContactVehicleRegister(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Stores the country through the base class's property so that the country check, and
        /// CanFindRegister on a later parent, read the same field.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            LoadProperty(Library.Contact.ContactVehicle.IDRegistrationCountryProperty, criteria.IDRegistrationCountry);
            LoadProperty(SuccesfullyLoadedProperty, false);
            // With FetchEmpty set, Data stays unset and SuccesfullyLoaded stays false. Otherwise
            // Data starts as an empty snapshot, so it is non-null even when the service is skipped
            // or returns nothing.
            if (!criteria.FetchEmpty)
            {
                LoadProperty(DataProperty, ContactVehicleRegisterData.Empty());
                // The register service is called only for the CzechRepublic country and a
                // non-empty VIN; any other input returns an object with default values and no
                // flags raised.
                if (!string.IsNullOrEmpty(criteria.VIN) && IDRegistrationCountry == (int)Core.Contact.Enum.VehicleRegistrationCountry.CzechRepublic)
                    FetchRVMDCR(criteria.VIN);
            }
            // Runs on every path, after all values have been loaded.
            MarkOld();
        }

        /// <summary>
        /// Calls the register service and maps its reply onto this object's inherited fields, using
        /// int.MinValue as the marker for any reference id it cannot resolve.
        /// </summary>
        private void FetchRVMDCR(string vin)
        {
            var wsRVMDCR = new BRATEREX.Library.B2B.RVMDCR.RVMDCRClient();
            VehicleInfo vehicleInfo = null;
            try
            {
                // Only the VIN is sent; both other arguments are passed as empty strings.
                vehicleInfo = wsRVMDCR.GetVehicleInfo(vin, string.Empty, string.Empty);
            }
            catch
            {
                // Any failure of the service call surfaces as an AvalancheException built from a
                // formatted resource message.
                throw new AvalancheException(string.Format(Resources.WebRequest_Error, "Registr vozidel"));
            }         

            // A null reply leaves every field at its default, Data as the empty snapshot and
            // SuccesfullyLoaded false.
            if (vehicleInfo != null)
            {
                // The brand text, with diacritics removed, is looked up by Name in the brand dial.
                // A missing brand or no matching entry yields int.MinValue.
                int idVehicleBrand = (!string.IsNullOrEmpty(vehicleInfo.Brand) ? ToolSupport.GetDial("VehicleBrandDialX").GetEntry("Name", TextSupport.RemoveDiacritics(vehicleInfo.Brand))?.ID : null) ?? int.MinValue;
                // Series dial names are matched by suffix. A series "ABC" gives the filter " -
                // ABC", which matches an entry named "Brand - ABC".
                string modelSerieNameFilter = string.IsNullOrEmpty(vehicleInfo.ModelSerieName) ? string.Empty : " - " + vehicleInfo.ModelSerieName;
                // The search is skipped, giving an empty sequence, when there is no series name or
                // the brand was not resolved.
                var modelSeries = string.IsNullOrEmpty(modelSerieNameFilter) || idVehicleBrand == int.MinValue ? Enumerable.Empty<VehicleModelSerieDialEntry>() : ((VehicleModelSerieDial)ToolSupport.GetDial("VehicleModelSerieDialX")).Where(i => i.IDVehicleBrand == idVehicleBrand && i.Name.EndsWith(modelSerieNameFilter));
                // Only exactly one match is taken as the series id. Zero matches or several
                // matches both give int.MinValue.
                int idVehicleModelSerie = modelSeries.Count() == 1 ? modelSeries.First().ID : int.MinValue;

                IDVehicleBrand = idVehicleBrand;
                // The brand text is kept only when no brand id was found, so exactly one of the id
                // or the text carries the brand.
                BrandName = idVehicleBrand == int.MinValue ? vehicleInfo.Brand : string.Empty;
                IDVehicleModelSerie = idVehicleModelSerie;
                // Same rule as the brand: the series text is kept only when the series id stays
                // int.MinValue.
                ModelSerieName = idVehicleModelSerie == int.MinValue ? vehicleInfo.ModelSerieName : string.Empty;
                Model = vehicleInfo.ModelName;
                DateRegistration = vehicleInfo.DateRegistration;
                EngineType = vehicleInfo.EngineType;
                EngineMaxPower = vehicleInfo.EngineMaxPower;
                EngineStrokeVolume = vehicleInfo.EngineStrokeVolume;
                // The fuel type is trimmed and looked up by Code. A blank value or an unknown code
                // gives int.MinValue.
                IDVehicleFuel = !string.IsNullOrEmpty(vehicleInfo.FuelType) ? (ToolSupport.GetDial("VehicleFuelDialX").GetEntry("Code", vehicleInfo.FuelType.Trim())?.ID ?? int.MinValue) : int.MinValue;
                STKDate = vehicleInfo.STKDate;
                // The register supplies no separate manufacture year here, so the year of first
                // registration is used.
                ManufactureYear = vehicleInfo.DateRegistration.Year;

                // Both flags are set only on this successful path, and the raw items are kept as a
                // snapshot stamped with the current time.
                CanOverwriteData = true;
                SuccesfullyLoaded = true;
                Data = ContactVehicleRegisterData.Get(vehicleInfo);
            }
        }

        /// <summary>
        /// Persists nothing; a dirty object is only marked old, so register values are never saved
        /// from here.
        /// </summary>
        public override void Update()
        {
            if (IsDirty)
            {
                MarkOld();                
            }
        }

        /// <summary>
        /// Entry point used by the data portal; it expects the private Criteria built by the
        /// factory methods.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch(criteria as Criteria);
        }

        #endregion
    }
}
