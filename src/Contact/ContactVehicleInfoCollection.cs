using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Collection of detailed informations about vehicles of contact  in relation to the environment 
    /// </summary>
    [Serializable]
    public sealed class ContactVehicleInfoCollection : BusinessListBase<ContactVehicleInfoCollection, ContactVehicleInfo>
    {
        /// <summary>
        /// Načte kolekci z databáze asynchronně.
        /// </summary>
        /// <param name="callback">Metoda, která bude po dokončení načítání objektů kolekce zavolána.</param>
        /// <param name="idContactList">Seznam ID kontaktů.</param>
        /// <param name="idOwner">ID vlastníka.</param>
        public static void Get(EventHandler<DataPortalResult<ContactVehicleInfoCollection>> callback, int[] idContactList, int idOwner)
        {
            // Callback-based load. The result or error arrives in DataPortalResult when the fetch
            // completes, not on return from this method.
            DataPortal.BeginFetch(new Criteria(idContactList, idOwner), callback);
        }

        /// <summary>
        /// Načte kolekci z databáze.
        /// </summary>
        /// <param name="idContactList">Seznam ID kontaktů.</param>
        /// <param name="idOwner">ID vlastníka.</param>
        public static ContactVehicleInfoCollection Get(int[] idContactList, int idOwner)
        {
            // Synchronous load of the vehicles for several contacts under one owner.
            return Get(new Criteria(idContactList, idOwner));
        }

        /// <summary>
        /// Načtení kolekce na základě zadaných kritérií.
        /// </summary>
        /// <param name="criteria">Kritérium</param>
        private static ContactVehicleInfoCollection Get(Criteria criteria)
        {
            // On the server the collection fetches in-process. Elsewhere the call goes through
            // DataPortal, which reaches DataPortalFetch on the server.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ContactVehicleInfoCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return DataPortal.Fetch<ContactVehicleInfoCollection>(criteria);
            }
        }

        #region Construktory

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="info">Serializační informace.</param>
        /// <param name="context">Serializační kontext.</param>
        private ContactVehicleInfoCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        private ContactVehicleInfoCollection()
        {
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Metoda provede načtení kolekce podle zadaného kritéria.
        /// </summary>
        /// <param name="criteria">Kritérium hledání.</param>
        private void Fetch(Criteria criteria)
        {
            var map = new DataMap(2);
            // The array is passed as is to the contact table parameter. Empty or null arrays are
            // not checked here, and the procedure's handling of them decides the result.
            map.Add("IDContactTable", criteria.IDContactList);
            map.Add("IDOwner", criteria.IDOwner);

            // Uses the same procedure as the single-item fetch. Each result row becomes an item
            // via ContactVehicleInfo.Get(DataMap).
            this.Fetch("pContactVehicleInfo_S", map, ContactVehicleInfo.Get);
        }

        #endregion

        #region DataPortal

        /// <summary>
        /// Provádí se po načtení vlastního objektu.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            // The cast only succeeds for this collection's private Criteria type.
            Fetch((Criteria)criteria);
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Serializable so it can travel through the data portal. The array reference is stored
        /// without copying, so later changes to the caller's array are visible before the fetch
        /// runs.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Vlastnost pro atribut <see cref="IDContactList"/>.
            /// </summary>
            private static IPropertyInfo<int[]> IDContactListProperty = RegisterProperty<int[]>(p => p.IDContactList);

            /// <summary>
            /// Pole ID kontaktů
            /// </summary>
            public int[] IDContactList
            {
                get { return this.ReadProperty(IDContactListProperty); }
                private set { this.LoadProperty(IDContactListProperty, value); }
            }

            /// <summary>
            /// Vlastnost pro atribut <see cref="IDOwner"/>.
            /// </summary>
            private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

            /// <summary>
            /// ID vlastníka.
            /// </summary>
            public int IDOwner
            {
                get { return this.ReadProperty(IDOwnerProperty); }
                private set { this.LoadProperty(IDOwnerProperty, value); }
            }

            public Criteria(int[] idContactList, int idOwner)
            {
                this.IDContactList = idContactList;
                this.IDOwner = idOwner;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        #endregion
    }
}
