/*
 * Holds the filter values for a tyre store search and runs that search into a
 * VehicleWheelStoreCollection. A browser comes only from Get(idOwner, idBranch), which wraps both
 * ids in a Criteria and calls Fetch. Fetch loads the ids, sets an empty collection and marks the
 * object old; after that the two ids have no setter. The caller sets tread depth, plate filter and
 * owner name, then Search or SearchAsync passes all five values to the collection's factory and
 * replaces Collection with the result.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Store
{
    [Serializable]
    public class VehicleWheelStoreBrowser : BusinessBase<VehicleWheelStoreBrowser>
    {
        #region Business Properties and Methods

        /// <summary>
        /// Backing field for IDOwner, which is declared further down; the property has only a
        /// getter, so Fetch writing through LoadProperty is the only way a value gets in.
        /// </summary>
        protected static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner, new Fetch(false), new Insert(false), new Update(false), new TrackStatus(false, false));
        /// <summary>
        /// Číslo provozovatele
        /// </summary>
        public int IDBranch
        {
            get { return ReadProperty(IDBranchProperty); }
        }

        /// <summary>
        /// Backing field for IDBranch; like the owner id it is written only by Fetch and then stays
        /// fixed for the life of the browser.
        /// </summary>
        protected static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch, new Fetch(false), new Insert(false), new Update(false), new TrackStatus(false, false));
        /// <summary>
        /// Číslo majitele vozidla.
        /// </summary>
        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
        }

        /// <summary>
        /// Maximální zůstatek hloubky dezénu 
        /// </summary>
        public int TreadDepthLessThen
        {
            get { return ReadProperty(TreadDepthLessThenProperty); }
            set { SetProperty(TreadDepthLessThenProperty, value); }
        }
        protected static IPropertyInfo<int> TreadDepthLessThenProperty = RegisterProperty<int>(p => p.TreadDepthLessThen, Resources.PartnerVehicleStoreInfo_TreadDepth, new Fetch(false), new Insert(false), new Update(false), new TrackStatus(false, false));

        /// <summary>
        /// Filtr SPZ vozidla.
        /// </summary>
        public string SPZFilter
        {
            get { return ReadProperty(SPZFilterProperty); }
            set { SetProperty(SPZFilterProperty, value); }
        }
        protected static IPropertyInfo<string> SPZFilterProperty = RegisterProperty<string>(p => p.SPZFilter, Resources.ContactVehicle_SPZ, new Fetch(false), new Insert(false), new Update(false), new TrackStatus(false, false));

        /// <summary>
        /// Filtr jména vlastníka vozidla.
        /// </summary>
        public string VehicleOwnerName
        {
            get { return ReadProperty(VehicleOwnerNameProperty); }
            set { SetProperty(VehicleOwnerNameProperty, value); }
        }
        protected static IPropertyInfo<string> VehicleOwnerNameProperty = RegisterProperty<string>(p => p.VehicleOwnerName, Resources.ContactVehicle_IDContactOwner, new Fetch(false), new Insert(false), new Update(false), new TrackStatus(false, false));


        /// <summary>
        /// The internal setter means code outside the assembly cannot swap the list; after Get it
        /// holds an empty collection rather than null, so callers can enumerate it before the first
        /// search.
        /// </summary>
        public VehicleWheelStoreCollection Collection
        {
            get { return ReadProperty(CollectionProperty); }
            internal set { SetProperty(CollectionProperty, value); }
        }
        protected static IPropertyInfo<VehicleWheelStoreCollection> CollectionProperty = RegisterProperty<VehicleWheelStoreCollection>(p => p.Collection, new TrackStatus(false, false));

        /// <summary>
        /// Always true: no filter value is required, so a search with every filter left at its
        /// default is allowed.
        /// </summary>
        public bool CanSearch()
        {
            return true;
        }

        public void Search()
        {
            // Blocks until the collection is fetched, then replaces the previous Collection as a
            // whole; results are never merged with an earlier search.
            Collection = VehicleWheelStoreCollection.Get(IDOwner, IDBranch, TreadDepthLessThen, SPZFilter, VehicleOwnerName);
        }

        public async Task SearchAsync()
        {
            // Collection is assigned only after the await completes, so if the fetch throws, the
            // earlier Collection is kept.
            Collection = await VehicleWheelStoreCollection.GetAsync(IDOwner, IDBranch, TreadDepthLessThen, SPZFilter, VehicleOwnerName);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The only public way to build a browser; no database read happens here, the ids are just
        /// stored for later searches.
        /// </summary>
        public static VehicleWheelStoreBrowser Get(int idOwner, int idBranch)
        {
            var criteria = new Criteria(idOwner, idBranch);
            return Get(criteria);
        }

        private static VehicleWheelStoreBrowser Get(Criteria criteria)
        {
            var result = new VehicleWheelStoreBrowser();
            // Fetch is called directly on the new instance instead of through a data portal,
            // because it only copies the criteria values into properties.
            result.Fetch(criteria);
            return result;
        }

        #endregion

        #region Data Access & Factory Constructors

        #region Criteria

        /// <summary>
        /// Carries the two ids from Get into Fetch; the private setters use LoadProperty, so the
        /// values can be set only in the constructor.
        /// </summary>
        [Serializable]
        protected sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            public int IDOwner
            {
                get { return ReadProperty(IDOwnerProperty); }
                private set { LoadProperty(IDOwnerProperty, value); }
            }

            private static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);
            public int IDBranch
            {
                get { return ReadProperty(IDBranchProperty); }
                private set { LoadProperty(IDBranchProperty, value); }
            }

            public Criteria(int idOwner, int idBranch)
            {
                IDOwner = idOwner;
                IDBranch = idBranch;
            }

            #region Serialization

            /// <summary>
            /// Deserialization constructor required by the Serializable pattern; it only forwards
            /// to the base class.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
            #endregion
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected so that instances are created through Get, which guarantees that Fetch has
        /// loaded the ids and the empty collection.
        /// </summary>
        protected VehicleWheelStoreBrowser() { }
        protected VehicleWheelStoreBrowser(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        #region Root Data Access

        protected void Fetch(Criteria criteria)
        {
            LoadProperty(IDOwnerProperty, criteria.IDOwner);
            LoadProperty(IDBranchProperty, criteria.IDBranch);
            // An empty list from New rather than a fetched one, so no rows appear until Search or
            // SearchAsync runs.
            LoadProperty(CollectionProperty, VehicleWheelStoreCollection.New());
            // Marks the object as already existing instead of new, since its state comes from the
            // criteria and not from user input.
            MarkOld();
        }

        #endregion

        #endregion
    }
}
