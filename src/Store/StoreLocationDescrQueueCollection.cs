/*
 * Fetches a list of StoreLocationDescrQueue rows for one store, optionally narrowed by unit, item
 * and contact location; int.MinValue means a filter is not set. The synchronous Get runs Fetch
 * directly on the server and goes through the DataPortal elsewhere. The callback overload always
 * starts an asynchronous DataPortal fetch. Fetch turns the Criteria into a parameter map, runs the
 * query, and records whether an item filter was used, which the two opposite flags report.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using BRATEREX.Library.Properties;
using VELVITO.Library;
using VELVITO.Library.Core;
using System.Runtime.Serialization;

namespace VELVITO.Library.Store {
	[Serializable]
	public sealed class StoreLocationDescrQueueCollection : BusinessListBase<StoreLocationDescrQueueCollection, StoreLocationDescrQueue> {

        #region  Attributes

        /// <summary>
        /// Set to true only by Fetch when an item was given. It stays false for GetEmpty and for
        /// fetches by store or location alone.
        /// </summary>
        private bool _itemLocations = false;

		public bool ItemLocations{
			get { return _itemLocations; }
		}

		/// <summary>
		/// Always the inverse of ItemLocations.
		/// </summary>
		public bool LocationItems{
			get { return !_itemLocations; }
		}
        #endregion
        
        #region  Factory Methods

        /// <summary>
        /// Returns a list with no rows and runs no query. Its ItemLocations is false.
        /// </summary>
        public static StoreLocationDescrQueueCollection GetEmpty() {
            return new StoreLocationDescrQueueCollection();
        }
        /// <summary>
        /// Does not check the execution location. It always uses DataPortal.BeginFetch and reports
        /// the result through callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<StoreLocationDescrQueueCollection>> callback, int idStore, int idUnit, int idItem, int idContactLocation) {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<StoreLocationDescrQueueCollection>(new Criteria(idStore, idUnit, idItem, idContactLocation), callback);
        }
        public static StoreLocationDescrQueueCollection Get(int idStore, int idUnit, int idItem, int idContactLocation) {
			return Get(new Criteria(idStore, idUnit, idItem, idContactLocation));
        }

		private static StoreLocationDescrQueueCollection Get(Criteria criteria) {
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
				var collection = new StoreLocationDescrQueueCollection();
				collection.Fetch(criteria);
				return (collection);
			}
			else
				return (DataPortal.Fetch<StoreLocationDescrQueueCollection>(criteria));
		}
		#endregion

		#region  Constructors
		private StoreLocationDescrQueueCollection() : base() { /* require use of factory method */ }
        #endregion //Constructors

        #region  Serialization Constructors
        private StoreLocationDescrQueueCollection(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
        #endregion //Serialization Constructors

        private void Fetch(Criteria criteria) {
			// IDStore and the current language are always sent, and the capacity of 5 covers these
			// two plus the three optional keys. For example, idUnit int.MinValue, idItem 7 and
			// idContactLocation int.MinValue send IDStore, IDLanguage and IDItem, and set
			// _itemLocations.
			DataMap param = new DataMap(5) { { "IDStore", criteria.IDStore }, { "IDLanguage", LanguageSupport.GetIDLanguage() }};
			if (criteria.IDUnit != int.MinValue)
				param.Add("IDUnit", criteria.IDUnit);
			if (criteria.IDItem != int.MinValue){ 
				param.Add("IDItem", criteria.IDItem);
				_itemLocations = true;
			}
			if (criteria.IDContactLocation != int.MinValue)
				param.Add("IDContactLocation", criteria.IDContactLocation);
			// StoreLocationDescrQueue.Get builds one child from each returned DataMap row.
			Fetch("pStoreLocationDescrQueue_S", param, StoreLocationDescrQueue.Get);
        }
        /// <summary>
        /// Reached through the DataPortal path of Get and of the callback overload. It does the
        /// same work as the server branch of Get.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria) {
            Fetch(criteria);
        }

        #region  Criteria
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria> {
            #region  Fields

            private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore);
            private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            private static IPropertyInfo<int> IDContactLocationProperty = RegisterProperty<int>(p => p.IDContactLocation);
            #endregion

            #region  Properties

            /// <summary>
            /// Private setters keep the criteria fixed after construction. Values go in only
            /// through the constructor.
            /// </summary>
            public int IDContactLocation { get { return ReadProperty(IDContactLocationProperty); } private set { LoadProperty(IDContactLocationProperty, value); } }
            public int IDItem { get { return ReadProperty(IDItemProperty); } private set { LoadProperty(IDItemProperty, value); } }
            public int IDUnit { get { return ReadProperty(IDUnitProperty); } private set { LoadProperty(IDUnitProperty, value); } }
            public int IDStore { get { return ReadProperty(IDStoreProperty); } private set { LoadProperty(IDStoreProperty, value); } }
            #endregion

            public Criteria(int idStore, int idUnit, int idItem, int idContactLocation) {
                IDStore = idStore;
                IDUnit = idUnit;
                IDItem = idItem;
                IDContactLocation = idContactLocation;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) {
            }
        }
        #endregion
    }
}
