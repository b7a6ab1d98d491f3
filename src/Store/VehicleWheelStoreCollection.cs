/*
 * Loads tyre store rows from one of two stored procedures and turns them into text summaries. Each
 * public Get or GetAsync overload packs its arguments into one of three Criteria shapes: text
 * filters, a vehicle id, or a date range. The callback overloads always go through
 * DataPortal.BeginFetch. The private Get and GetAsync call Fetch directly when already on the
 * server and otherwise use DataPortal, which reaches Fetch through DataPortalFetch. Fetch chooses
 * the procedure by whether DateFrom is set. Before transport, Criteria.GetParameters rewrites the
 * two text filters with SearchStringConverter.
 */
using System;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core; // Třída komponenty "ContactLocation"
using System.Linq;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using System.Threading.Tasks;
using System.Globalization;

namespace VELVITO.Library.Store
{    
    /// <summary>
    /// Kolekce výstupu simulace aktuálního stavu pneumatik vozového parku pro STM.
    /// </summary>
    [Serializable]
	public sealed class VehicleWheelStoreCollection : BusinessListBase<VehicleWheelStoreCollection, VehicleWheelStore>
	{

        #region Query

        /// <summary>
        /// Keeps only items of the given external store type and joins dimension and brand model,
        /// trimming so an empty part leaves no stray space. It then groups equal texts and writes
        /// one "count × text" line per group, in order of first occurrence. Example: three items
        /// "A"+"B" and one "C"+"" give "3 × A B" and "1 × C" on separate lines. No matching items
        /// give an empty string.
        /// </summary>
        public string GetSimpleSummary(int idStoreExternalType)
        {
            var ci = CultureInfo.InvariantCulture;
            var items = this.Where(i => i.IDStoreExternalType == idStoreExternalType)
                .Select(i => (i.PneuDimension + " " + i.PneuBrandModel).Trim())
                .GroupBy(i => i, i => i)
                .Select(i => i.Count().ToString(ci) + " × " + i.Key);
            return string.Join(Environment.NewLine, items);
        }

        /// <summary>
        /// Works like GetSimpleSummary, but the group key is an anonymous type compared by value on
        /// both description and IDContactLocation. The same tyre stored at two locations therefore
        /// yields two lines, each prefixed by that location's code. The dial is fetched and cast
        /// before filtering, so the cast runs even when no item matches.
        /// </summary>
        public string GetStoreLocationSummary(int idStoreExternalType)
        {
            var ci = CultureInfo.InvariantCulture;
            var contactLocationDial = (ContactLocationDial)GetContainerDial("ContactLocationDialX");
            var items = this.Where(i => i.IDStoreExternalType == idStoreExternalType)
                .Select(i => new { Description = (i.PneuDimension + " " + i.PneuBrandModel).Trim(), i.IDContactLocation })
                .GroupBy(i => i, i => i)
                .Select(i => {
                    // int.MinValue marks an item without a location, so no dial lookup is made; a
                    // missing entry or a missing Code both yield an empty code.
                    var entry = i.Key.IDContactLocation == int.MinValue ? null : contactLocationDial.GetEntry("ID", i.Key.IDContactLocation);
                    var storeCode = entry?.Code ?? string.Empty;
                    // The separating space is added only when there is a code. Example: code "S1"
                    // with two items gives "S1 2 × A B"; with no code it gives "2 × A B".
                    return storeCode + (string.IsNullOrEmpty(storeCode) ? string.Empty : " ") + i.Count().ToString(ci) + " × " + i.Key.Description;
                });
            return string.Join(Environment.NewLine, items);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Returns a fresh list without any fetch, the same as New.
        /// </summary>
        public static VehicleWheelStoreCollection Empty()
        {
            return new VehicleWheelStoreCollection();
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        public static VehicleWheelStoreCollection New()
		{
			return new VehicleWheelStoreCollection();
        }
        /// <summary>
        /// Asynchronous callback variant of the text filter search; the result or error arrives in
        /// the DataPortalResult passed to the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<VehicleWheelStoreCollection>> callback, int idOwner, int idBranch, int treadDepthLessThen, string spzFilter, string vehicleOwnerName)
		{
			var criteria = new Criteria(idOwner, idBranch, treadDepthLessThen, spzFilter, vehicleOwnerName);
            DataPortal.BeginFetch<VehicleWheelStoreCollection>(criteria, callback);
		}

		public static VehicleWheelStoreCollection Get(int idOwner, int idBranch, int treadDepthLessThen, string spzFilter, string vehicleOwnerName)
		{
            var criteria = new Criteria(idOwner, idBranch, treadDepthLessThen, spzFilter, vehicleOwnerName);
			return Get(criteria);
		}

        /// <summary>
        /// Criteria carrying a vehicle id leave DateFrom unset, so Fetch uses the plain store
        /// procedure.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<VehicleWheelStoreCollection>> callback, int idOwner, int idBranch, int idVehicle)
		{
            var criteria = new Criteria(idOwner, idBranch, idVehicle);
            DataPortal.BeginFetch<VehicleWheelStoreCollection>(criteria, callback);
		}

        public static VehicleWheelStoreCollection Get(int idOwner, int idBranch, int idVehicle)
		{
            var criteria = new Criteria(idOwner, idBranch, idVehicle);
			return Get(criteria);
		}

        /// <summary>
        /// Date range variant; a dateFrom other than DateTime.MinValue makes Fetch use the out
        /// report procedure.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<VehicleWheelStoreCollection>> callback, int idOwner, int idBranch, DateTime dateFrom, DateTime dateTo)
		{
			var criteria = new Criteria(idOwner, idBranch, dateFrom, dateTo);
            DataPortal.BeginFetch<VehicleWheelStoreCollection>(criteria, callback);
		}

        public static Task<VehicleWheelStoreCollection> GetAsync(int idOwner, int idBranch, int treadDepthLessThen, string spzFilter, string vehicleOwnerName)
        {
            var criteria = new Criteria(idOwner, idBranch, treadDepthLessThen, spzFilter, vehicleOwnerName);
            return GetAsync(criteria);
        }

        public static Task<VehicleWheelStoreCollection> GetAsync(int idOwner, int idBranch, int idVehicle)
        {
            var criteria = new Criteria(idOwner, idBranch, idVehicle);
            return GetAsync(criteria);
        }

        public static VehicleWheelStoreCollection Get(int idOwner, int idBranch, DateTime dateFrom, DateTime dateTo)
		{
			var criteria = new Criteria(idOwner, idBranch, dateFrom, dateTo);
			return Get(criteria);
		}

        /// <summary>
        /// On the server Fetch runs in process on a new instance; elsewhere DataPortal.Fetch
        /// forwards the criteria and ends in DataPortalFetch.
        /// </summary>
        private static VehicleWheelStoreCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new VehicleWheelStoreCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<VehicleWheelStoreCollection>(criteria);
            }
        }

        public static Task<VehicleWheelStoreCollection> GetAsync(int idOwner, int idBranch, DateTime dateFrom, DateTime dateTo)
        {
            var criteria = new Criteria(idOwner, idBranch, dateFrom, dateTo);
            return GetAsync(criteria);
        }

        private static Task<VehicleWheelStoreCollection> GetAsync(Criteria criteria)
        {
            // On the server the synchronous Fetch is run on the thread pool via Task.Run, so the
            // awaiting caller is not blocked; a fetch exception surfaces when the task is awaited.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return Task.Run(() =>
                {
                    var result = new VehicleWheelStoreCollection();
                    result.Fetch(criteria);
                    return result;
                });
            }
            else
            {
                return DataPortal.FetchAsync<VehicleWheelStoreCollection>(criteria);
            }
        }

        #endregion

        #region Data Access & Factory Constructors

        #region Constructors

        /// <summary>
        /// Private constructors force creation through the factories, which always fill the list
        /// from a Criteria.
        /// </summary>
        private VehicleWheelStoreCollection() { }
        private VehicleWheelStoreCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Criteria
        [Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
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

            private static IPropertyInfo<int> TreadDepthLessThenProperty = RegisterProperty<int>(p => p.TreadDepthLessThen);
            public int TreadDepthLessThen
            {
                get { return ReadProperty(TreadDepthLessThenProperty); }
                private set { LoadProperty(TreadDepthLessThenProperty, value); }
            }

            private static IPropertyInfo<string> SPZFilterProperty = RegisterProperty<string>(p => p.SPZFilter);
            public string SPZFilter
            {
                get { return ReadProperty(SPZFilterProperty); }
                private set { LoadProperty(SPZFilterProperty, value); }
            }

            private static IPropertyInfo<string> VehicleOwnerNameProperty = RegisterProperty<string>(p => p.VehicleOwnerName);
            public string VehicleOwnerName
            {
                get { return ReadProperty(VehicleOwnerNameProperty); }
                private set { LoadProperty(VehicleOwnerNameProperty, value); }
            }

            private static IPropertyInfo<int> IDVehicleProperty = RegisterProperty<int>(p => p.IDVehicle);
            public int IDVehicle
            {
                get { return ReadProperty(IDVehicleProperty); }
                private set { LoadProperty(IDVehicleProperty, value); }
            }

            private static IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom);
            public DateTime DateFrom
            {
                get { return ReadProperty(DateFromProperty); }
                private set { LoadProperty(DateFromProperty, value); }
            }

            private static IPropertyInfo<DateTime> DateToProperty = RegisterProperty<DateTime>(p => p.DateTo);
            public DateTime DateTo
            {
                get { return ReadProperty(DateToProperty); }
                private set { LoadProperty(DateToProperty, value); }
            }

			/// <summary>
			/// Shared by the three public constructors to set both ids. Each public shape loads
			/// only its own extra values and leaves the rest unset, and Fetch relies on an unset
			/// DateFrom reading as DateTime.MinValue.
			/// </summary>
			private Criteria(int idOwner, int idBranch)
			{
				IDOwner = idOwner;
				IDBranch = idBranch;
			}

			public Criteria(int idOwner, int idBranch, int treadDepthLessThen, string spzFilter, string vehicleOwnerName) : this(idOwner, idBranch)
			{
				TreadDepthLessThen = treadDepthLessThen;
				SPZFilter = spzFilter;
                VehicleOwnerName = vehicleOwnerName;
			}

            public Criteria(int idOwner, int idBranch, int idVehicle) : this(idOwner, idBranch)
			{
                IDVehicle = idVehicle;
			}

            public Criteria(int idOwner, int idBranch, DateTime dateFrom, DateTime dateTo) : this(idOwner, idBranch)
			{
				DateFrom = dateFrom;
				DateTo = dateTo;
			}

            #region Serialization
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
			#endregion

            /// <summary>
            /// Starts from the base parameter map and replaces only the two text filter entries,
            /// and only when they are present; every other key goes through unchanged.
            /// </summary>
            public override DataMap GetParameters()
            {
                var parameters = base.GetParameters();
                // Koverze polí pro přenos mezi klientem a Application Serverem - motýlí "koverter"
                object value;
                if (parameters.TryGetValue(nameof(SPZFilter), out value))
                {
                    // Převod filtru SPZ
                    parameters[nameof(SPZFilter)] = SearchStringConverter.Instance.ConvertTarget((string)value);
                }

                if (parameters.TryGetValue(nameof(VehicleOwnerName), out value))
                {
                    // Převod vlastníka vozidla
                    parameters[nameof(VehicleOwnerName)] = SearchStringConverter.Instance.ConvertTarget((string)value);
                }
                // Konec konverze

                return parameters;
            }
		}
        #endregion

        #region Root Data Access

        private void Fetch(Criteria criteria)
        {
            // The choice rests solely on DateFrom. Text filter and vehicle criteria read as
            // DateTime.MinValue and use "pVehicleWheelStore_S". A date range with a real start
            // uses "pVehicleWheelStoreOutReport_S", but a date range starting at DateTime.MinValue
            // falls back to the first procedure.
            string sourceName = criteria.DateFrom == DateTime.MinValue ? "pVehicleWheelStore_S" : "pVehicleWheelStoreOutReport_S";
            // VehicleWheelStore.Get is passed to the base Fetch as the factory for the items it
            // loads into this list.
            base.Fetch(sourceName, criteria, VehicleWheelStore.Get);
        }

        /// <summary>
        /// Entry point the data portal calls for this list; the cast expects the private Criteria
        /// type that every factory here builds.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #endregion
        #endregion
    }
}
