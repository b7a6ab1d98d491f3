using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    using Properties = BRATEREX.Library.Properties;

    /// <summary>
    /// Detailní informace o vozidle kontaktu ve vztahu k prostředí
    /// </summary>
    [Serializable]
    public class ContactVehicleInfo : BusinessBase<ContactVehicleInfo>
    {
        #region properties

        /// <summary>
        /// Vlastnost pro atribut <see cref="IDContact"/>.
        /// </summary>
        protected static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, new PropertyMetadata.Key());

        /// <summary>
        /// IDContact
        /// </summary>
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="SPZ"/>.
        /// </summary>
        protected static IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ, () => Properties.Resources.ContactVehicle_SPZ);

        /// <summary>
        /// SPZ 
        /// </summary>
        public string SPZ
        {
            get { return ReadProperty(SPZProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="IDVehicleKind"/>.
        /// </summary>
        private static IPropertyInfo<int> IDVehicleKindProperty = RegisterProperty<int>(p => p.IDVehicleKind, () => Properties.Resources.ContactVehicle_IDVehicleKind);

        /// <summary>
        /// IDVehicleKind
        /// </summary>
        public int IDVehicleKind
        {
            get { return ReadProperty(IDVehicleKindProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="BrandName"/>.
        /// </summary>
        private static IPropertyInfo<string> BrandNameProperty = RegisterProperty<string>(p => p.BrandName, () => Properties.Resources.ContactVehicle_IDVehicleBrand);

        /// <summary>
        /// BrandName
        /// </summary>
        public string BrandName
        {
            get { return ReadProperty(BrandNameProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="IDContactOwner"/>.
        /// </summary>
        private static IPropertyInfo<int> IDContactOwnerProperty = RegisterProperty<int>(p => p.IDContactOwner, () => Properties.Resources.ContactVehicle_IDContactOwner);

        /// <summary>
        /// IDContactOwner
        /// </summary>
        public int IDContactOwner
        {
            get { return ReadProperty(IDContactOwnerProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="IDContactTypeOwner"/>.
        /// </summary>
        private static IPropertyInfo<int> IDContactTypeOwnerProperty = RegisterProperty<int>(
            p => p.IDContactTypeOwner,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// IDContactTypeOwner
        /// </summary>
        public int IDContactTypeOwner
        {
            get { return ReadProperty(IDContactTypeOwnerProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="OwnerName"/>.
        /// </summary>
        private static IPropertyInfo<string> OwnerNameProperty = RegisterProperty<string>(
            p => p.OwnerName,
            () => Properties.Resources.ContactVehicle_IDContactOwner,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// OwnerName
        /// </summary>
        public string OwnerName
        {
            get { return ReadProperty(OwnerNameProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="IDContactOperator"/>.
        /// </summary>
        private static IPropertyInfo<int> IDContactOperatorProperty = RegisterProperty<int>(p => p.IDContactOperator, () => Properties.Resources.ContactVehicle_IDContactOperator);

        /// <summary>
        /// IDContactOperator
        /// </summary>
        public int IDContactOperator
        {
            get { return ReadProperty(IDContactOperatorProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="OperatorName"/>.
        /// </summary>
        private static IPropertyInfo<string> OperatorNameProperty = RegisterProperty<string>(
            p => p.OperatorName,
            () => Properties.Resources.ContactVehicle_IDContactOperator,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// OperatorName
        /// </summary>
        public string OperatorName
        {
            get { return ReadProperty(OperatorNameProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="IDContactDriver"/>
        /// </summary>
        private static IPropertyInfo<int> IDContactDriverProperty = RegisterProperty<int>(p => p.IDContactDriver, () => Properties.Resources.ContactVehicle_IDContactDriver);

        /// <summary>
        /// IDContactDriver
        /// </summary>
        public int IDContactDriver
        {
            get { return ReadProperty(IDContactDriverProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="DriverName"/>.
        /// </summary>
        private static IPropertyInfo<string> DriverNameProperty = RegisterProperty<string>(
            p => p.DriverName,
            () => Properties.Resources.ContactVehicle_IDContactDriver,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// DriverName
        /// </summary>
        public string DriverName
        {
            get { return ReadProperty(DriverNameProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="DriverPhone"/>.
        /// </summary>
        private static IPropertyInfo<string> DriverPhoneProperty = RegisterProperty<string>(
            p => p.DriverPhone,
            () => Properties.Resources.ContactVehicle_DriverPhone,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// DriverPhone
        /// </summary>
        public string DriverPhone
        {
            get { return ReadProperty(DriverPhoneProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="DriverEmail"/>.
        /// </summary>
        private static IPropertyInfo<string> DriverEmailProperty = RegisterProperty<string>(
            p => p.DriverEmail,
            () => Properties.Resources.ContactVehicle_DriverEmail,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// DriverEmail
        /// </summary>
        public string DriverEmail
        {
            get { return ReadProperty(DriverEmailProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="DriverDesc"/>.
        /// </summary>
        private static IPropertyInfo<string> DriverDescProperty = RegisterProperty<string>(
            p => p.DriverDesc,
            () => Properties.Resources.ContactVehicle_IDContactDriver,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// DriverDesc, driver info from driver data
        /// </summary>
        public string DriverDesc
        {
            // Computed only from DriverName, DriverPhone and DriverEmail; its registration has
            // Fetch(false), so it is never loaded from data. Empty or null phone and e-mail are
            // skipped with their separators, e.g. name "A", phone "", e-mail "b@c" gives "A, b@c".
            // A null DriverName concatenates as empty, so the result can start with ", ".
            get { return this.DriverName + (!string.IsNullOrEmpty(this.DriverPhone) ? ", " + this.DriverPhone : string.Empty) + (!string.IsNullOrEmpty(this.DriverEmail) ? ", " + this.DriverEmail : string.Empty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="KMState"/>.
        /// </summary>
        private static IPropertyInfo<int> KMStateProperty = RegisterProperty<int>(p => p.KMState, () => Properties.Resources.ContactVehicle_KMState);

        /// <summary>
        /// KMState
        /// </summary>
        public int? KMState
        {
            get
            {
                // The backing property is a plain int, so a missing mileage is held as
                // int.MinValue. Any stored value other than int.MinValue, including 0 and
                // negatives, is returned as is.
                var kmState = ReadProperty(KMStateProperty);
                // int.MinValue is the only value mapped to null. Mileage can therefore not be
                // represented as exactly int.MinValue.
                if (kmState != int.MinValue)
                {
                    return kmState;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="VIN"/>.
        /// </summary>
        private static IPropertyInfo<string> VINProperty = RegisterProperty<string>(
            p => p.VIN,
            () => Properties.Resources.ContactVehicle_VIN,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// VIN
        /// </summary>
        public string VIN
        {
            get { return ReadProperty(VINProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="STKDate"/>.
        /// </summary>
        private static IPropertyInfo<DateTime> STKDateProperty = RegisterProperty<DateTime>(
          p => p.STKDate,
          () => Properties.Resources.ContactVehicle_STKDate,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// Date of next technical inspection
        /// </summary>
        public DateTime? STKDate
        {
            // As for DateRegistration, DateTime.MinValue marks a missing date and becomes null.
            get
            {
                var stkDate = ReadProperty(STKDateProperty);
                return stkDate != DateTime.MinValue ? stkDate : (DateTime?)null;
            }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="DateRegistration"/>.
        /// </summary>
        private static IPropertyInfo<DateTime> DateRegistrationProperty = RegisterProperty<DateTime>(
            p => p.DateRegistration,
            () => Properties.Resources.ContactVehicle_DateRegistration,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// DateRegistration
        /// </summary>
        public DateTime? DateRegistration
        {
            get
            {
                var dateRegistration = this.ReadProperty(DateRegistrationProperty);
                // DateTime.MinValue is the marker for a missing registration date and becomes
                // null. Every other date is returned unchanged.
                if (dateRegistration != DateTime.MinValue)
                {
                    return dateRegistration;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="ModelSerie"/>.
        /// </summary>
        private static IPropertyInfo<string> ModelSerieProperty = RegisterProperty<string>(
            p => p.ModelSerie,
            () => Properties.Resources.ContactVehicle_IDVehicleModelSerie,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// ModelSerie
        /// </summary>
        public string ModelSerie
        {
            get { return ReadProperty(ModelSerieProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="Model"/>.
        /// </summary>
        private static IPropertyInfo<string> ModelProperty = RegisterProperty<string>(
            p => p.Model,
            () => Properties.Resources.ContactVehicle_ModelName,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// Model
        /// </summary>
        public string Model
        {
            get { return ReadProperty(ModelProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="TyreRimDimensionSummer"/>.
        /// </summary>
        private static IPropertyInfo<decimal> TyreRimDimensionSummerProperty = RegisterProperty<decimal>(
            p => p.TyreRimDimensionSummer,
            () => Properties.Resources.ContactVehicle_TyreRimDimensionSummer,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// dimensions of summer tires, diameter/width (tire lift/rim width)
        /// </summary>
        public decimal TyreRimDimensionSummer
        {
            // Returned as a raw decimal with no missing-value mapping. An absent size reads as
            // whatever the property holds, 0 by default.
            get { return ReadProperty(TyreRimDimensionSummerProperty); }
        }

        /// <summary>
        /// Vlastnost pro atribut <see cref="TyreRimDimensionWinter"/>.
        /// </summary>
        private static IPropertyInfo<decimal> TyreRimDimensionWinterProperty = RegisterProperty<decimal>(
            p => p.TyreRimDimensionWinter,
            () => Properties.Resources.ContactVehicle_TyreRimDimensionWinter,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// dimensions of winter tires, diameter/width
        /// </summary>
        public decimal TyreRimDimensionWinter
        {
            get { return ReadProperty(TyreRimDimensionWinterProperty); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Získá obsah.
        /// </summary>
        /// <param name="idContact"></param>
        /// <param name="spz"></param>
        /// <returns></returns>
        public static ContactVehicleInfo Get(int idContact, string spz)
        {
            // Builds an object locally with only IDContact and SPZ set, with no data access. Every
            // other property keeps its default value.
            return new ContactVehicleInfo(idContact, spz);
        }

        /// <summary>
        /// Vrátí objekt.
        /// </summary>
        public static ContactVehicleInfo Get(int idContact, int idOwner)
        {
            // Loads one contact within one owner through the data portal path below.
            return Get(new Criteria(idContact, idOwner));
        }

        /// <summary>
        /// Vrátí objekt.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static ContactVehicleInfo Get(DataMap map)
        {
            // Builds the object from a row map. The collection uses this as its per-row factory.
            return new ContactVehicleInfo(map);
        }

        /// <summary>
        /// Vrátí objekt na základě zadaného kritéria.
        /// </summary>
        /// <param name="criteria">Kritéria.</param>
        private static ContactVehicleInfo Get(Criteria criteria)
        {
            // On the server the fetch runs in-process, which avoids a second portal hop. Elsewhere
            // the call goes through DataPortal, which ends in DataPortalFetch on the server side.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ContactVehicleInfo();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return DataPortal.Fetch<ContactVehicleInfo>(criteria);
            }
        }

        /// <summary>
        /// Vrátí objekt asynchronně
        /// </summary>
        public static Task<ContactVehicleInfo> GetAsync(int idContact, int idOwner)
        {
            // Always goes through DataPortal, even on the server, unlike the synchronous Get.
            return DataPortal.FetchAsync<ContactVehicleInfo>(new Criteria(idContact, idOwner));
        }

        #endregion

        #region Construktory

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="info">Serializační informace.</param>
        /// <param name="context">Serializační kontext.</param>
        protected ContactVehicleInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        protected ContactVehicleInfo()
        {
        }

        /// <summary>
        /// Konstruktor z mapy.
        /// </summary>
        /// <param name="map"></param>
        protected ContactVehicleInfo(DataMap map)
        {
            // Loads values straight from the map and marks the object old, without any query.
            this.Fetch(map);
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        protected ContactVehicleInfo(int idContact, string spz)
        {
            // LoadProperty sets the values without marking the object changed. MarkOld then flags
            // it as existing, non-new data.
            this.LoadProperty(IDContactProperty, idContact);
            this.LoadProperty(SPZProperty, spz);
            this.MarkOld();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Načtení vlastního objektu.
        /// </summary>
        protected void Fetch(Criteria criteria)
        {
            // The procedure takes a table of contact IDs, so a single contact is wrapped in a
            // one-element array. This lets the single and list fetch share pContactVehicleInfo_S.
            var map = new DataMap(2);
            map.Add("IDContactTable", new[] { criteria.IDContact });
            map.Add("IDOwner", criteria.IDOwner);

            // Fills the properties from the result of pContactVehicleInfo_S. Fields registered
            // with Fetch(false), such as DriverDesc, are not read.
            this.Fetch("pContactVehicleInfo_S", map);
            // Marks the object as old after loading, so it is treated as existing data rather than
            // new.
            this.MarkOld();
        }

        /// <summary>
        /// Provede načtení ze zadané mapy.
        /// </summary>
        /// <param name="map">Mapa.</param>
        private void Fetch(DataMap map)
        {
            // Copies the row values first, then marks the object old. FetchValues must come before
            // MarkOld.
            this.FetchValues(map);
            this.MarkOld();
        }

        #endregion

        #region DataPortal

        /// <summary>
        /// Provádí se po načtení vlastního objektu.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            // The portal passes criteria as object. Any type other than Criteria throws
            // InvalidCastException here.
            Fetch((Criteria)criteria);
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Carries the contact ID and owner ID across the data portal, so it must stay
        /// serializable. Its setters are private, so the values are fixed once constructed.
        /// </summary>
        [Serializable]
        protected sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Vlastnost pro atribut <see cref="IDContact"/>.
            /// </summary>
            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

            /// <summary>
            /// IDContact
            /// </summary>
            public int IDContact
            {
                get { return this.ReadProperty(IDContactProperty); }
                private set { this.LoadProperty(IDContactProperty, value); }
            }

            /// <summary>
            /// Vlastnost pro atribut <see cref="IDOwner"/>.
            /// </summary>
            private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

            /// <summary>
            /// IDOwner
            /// </summary>
            public int IDOwner
            {
                get { return this.ReadProperty(IDOwnerProperty); }
                private set { this.LoadProperty(IDOwnerProperty, value); }
            }

            public Criteria(int idContact, int idOwner)
            {
                this.IDContact = idContact;
                this.IDOwner = idOwner;
            }

            /// <summary>
            /// Used for deserialization when the criteria crosses the portal boundary.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        #endregion
    }
}
