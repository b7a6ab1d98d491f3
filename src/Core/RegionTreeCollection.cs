using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Resources;
using AvalancheX.Serialization;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using VECTON.Library.Properties;
using System.ComponentModel.DataAnnotations;

namespace VELVITO.Library.Core
{
	/// <summary>Collection RegionTreeCollection</summary>
	[Serializable]
	public sealed class RegionTreeCollection : TreeCollectionBase<RegionTreeCollection, RegionTree>

	{

		#region [Properties]
		private int _idCountry = int.MinValue;
		public int IDCountry { get { return _idCountry; } set { _idCountry = value; } }
		private string _zipCode = string.Empty;
		public string ZIPCode { get { return _zipCode; } set { _zipCode = value; } }
		public int IDRegion
		{
			get
			{
				// Returns int.MinValue when the list is empty or no node is flagged LastNode. Only
				// the first such node counts.
				var retVal = int.MinValue;
				if (this.Count.Equals(0))
				{
					return retVal;
				}

				foreach (var p in this)
				{
					if (p.LastNode)
					{
						retVal = p.ID;
						break;
					}
				}

				return retVal;
			}
		}

		public string Region
		{
			get
			{
				// Same rule as IDRegion: the name of the first LastNode node, or an empty string.
				var retVal = string.Empty;
				if (this.Count.Equals(0))
				{
					return retVal;
				}

				foreach (var p in this)
				{
					if (p.LastNode)
					{
						retVal = p.Name;
						break;
					}
				}

				return retVal;
			}
		}

		#endregion

		#region [Factory]
		#region Get

		/// <summary>
		/// Uses the IDCountry and ZIPCode set on this instance and returns a new collection. This
		/// instance is left unchanged.
		/// </summary>
		public RegionTreeCollection FindRegion()
		{
			return Get(_idCountry, _zipCode);
		}

		/// <summary>
		/// Asynchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <returns></returns>
		public static void Get(EventHandler<DataPortalResult<RegionTreeCollection>> callback)
		{
			// All int.MinValue and empty filters with LoadAll set to true request the full tree.
			var criteria = new FetchCriteria(int.MinValue, int.MinValue, string.Empty, true);
			DataPortal.BeginFetch<RegionTreeCollection>(criteria, callback);
		}

		/// <summary>
		/// Synchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <returns></returns>
		public static RegionTreeCollection Get()
		{
			var criteria = new FetchCriteria(int.MinValue, int.MinValue, string.Empty, true);
			return Get(criteria);
		}

		/// <summary>
		/// Asynchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <param name="idRegion">The id region</param>
		/// <returns></returns>
		public static void Get(EventHandler<DataPortalResult<RegionTreeCollection>> callback, int idRegion)
		{
			var criteria = new RegionTreeCollection.FetchCriteria(idRegion, int.MinValue, string.Empty, false);
			DataPortal.BeginFetch<RegionTreeCollection>(criteria, callback);
		}

		/// <summary>
		/// Synchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <param name="idRegion">The id region</param>
		/// <returns></returns>
		public static RegionTreeCollection Get(int idRegion)
		{
			var criteria = new RegionTreeCollection.FetchCriteria(idRegion, int.MinValue, string.Empty, false);
			return Get(criteria);
		}

		/// <summary>
		/// Asynchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <param name="idCountry">The id country</param>
		/// <param name="zipCode">The ZIP code</param>
		/// <returns></returns>
		public static void Get(EventHandler<DataPortalResult<RegionTreeCollection>> callback, int idCountry, string zipCode)
		{
			var criteria = new RegionTreeCollection.FetchCriteria(int.MinValue, idCountry, zipCode, false);
			DataPortal.BeginFetch<RegionTreeCollection>(criteria, callback);
		}

		/// <summary>
		/// Synchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <param name="idCountry">The id country</param>
		/// <param name="zipCode">The ZIP code</param>
		/// <returns></returns>
		public static RegionTreeCollection Get(int idCountry, string zipCode)
		{
			var criteria = new RegionTreeCollection.FetchCriteria(int.MinValue, idCountry, zipCode, false);
			return Get(criteria);
		}


		private static RegionTreeCollection Get(FetchCriteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var targetItem = new RegionTreeCollection();
				targetItem.Fetch(criteria);

				return targetItem;
			}

			return DataPortal.Fetch<RegionTreeCollection>(criteria);
		}

		/// <summary>
		/// Asynchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <param name="idRegion">The id region</param>
		/// <returns></returns>
		public static Task<RegionTreeCollection> GetAsync(int idRegion)
		{
			var criteria = new RegionTreeCollection.FetchCriteria(idRegion, int.MinValue, string.Empty, false);
			return GetAsync(criteria);
		}

		/// <summary>
		/// Asynchronously fetches an existing <see cref="RegionTreeCollection"/> instance.
		/// </summary>
		/// <returns></returns>
		public static Task<RegionTreeCollection> GetAsync(int idCountry, string zipCode)
		{
			var criteria = new RegionTreeCollection.FetchCriteria(int.MinValue, idCountry, zipCode, false);
			return GetAsync(criteria);
		}

		private static Task<RegionTreeCollection> GetAsync(FetchCriteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				// On the client the direct fetch runs on a worker thread, so the caller still gets
				// a Task.
				return Task.Run(() =>
					{
						var targetItem = new RegionTreeCollection();
						targetItem.Fetch(criteria);

						return targetItem;
					});
			}

			return DataPortal.FetchAsync<RegionTreeCollection>(criteria);
		}

		#endregion

		#endregion

		#region [Constructor]

		private RegionTreeCollection()
		{ /* Prevence proti primemu vytvareni instanci tridy 'RegionTreeCollection' */ }

		#endregion


		#region [Serialization]

		/// <summary>
		/// Initializes a new instance of the <see cref="RegionTreeCollection"/> class, initializing it from serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object that contains the data.</param>
		/// <param name="context">The streaming context that contains the source.</param>
		private RegionTreeCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			/* Prevence proti primemu vytvareni instanci tridy 'RegionTreeCollection' */
		}

		#endregion

		#region [DataAccess]
		#region [Criteria]
		[Serializable]
		private sealed class FetchCriteria : CriteriaBase<FetchCriteria>

		{

			#region [Properties]
			private static readonly IPropertyInfo<int> IDRegionProperty = RegisterProperty<int>(p => p.IDRegion);
			public int IDRegion
			{
				get { return ReadProperty(IDRegionProperty); }
				private set { LoadProperty(IDRegionProperty, value); }
			}

			private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
			public int IDCountry
			{
				get { return ReadProperty(IDCountryProperty); }
				private set { LoadProperty(IDCountryProperty, value); }
			}

			private static readonly IPropertyInfo<string> ZIPCodeProperty = RegisterProperty<string>(p => p.ZIPCode);
			public string ZIPCode
			{
				get { return ReadProperty(ZIPCodeProperty); }
				private set { LoadProperty(ZIPCodeProperty, value); }
			}

			private static readonly IPropertyInfo<bool> LoadAllProperty = RegisterProperty<bool>(p => p.LoadAll);
			public bool LoadAll
			{
				get { return ReadProperty(LoadAllProperty); }
				private set { LoadProperty(LoadAllProperty, value); }
			}

			#endregion

			#region [Constructor]
			public FetchCriteria(int idRegion, int idCountry, string zipCode, bool loadAll)
			{
				this.IDRegion = idRegion;
				this.IDCountry = idCountry;
				this.ZIPCode = zipCode;
				this.LoadAll = loadAll;
			}

			#endregion

			#region [Serialization]
			/// <summary>
				/// Initializes a new instance of the <see cref="FetchCriteria"/> class, initializing it from serialized data.
				/// </summary>
				/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> object that contains the data.</param>
				/// <param name="context">The source for this deserialization.</param>
			private FetchCriteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{ /* Prevence proti primemu vytvareni instanci tridy 'FetchCriteria' */ }

			#endregion
		}
		#endregion

		#region [Child data portal methods]

		private void Fetch(FetchCriteria criteria)
		{
			var param = new DataMap();
			// The region id wins over country and postal code. Country and postal code are sent
			// only when both are set. If neither filter is usable, only LoadAll is passed.
			if (!criteria.IDRegion.Equals(int.MinValue))
			{
				param.Add("IDRegion", criteria.IDRegion);
			}
			else if (!criteria.IDCountry.Equals(int.MinValue) && !string.IsNullOrEmpty(criteria.ZIPCode))
			{
				param.Add("IDCountry", criteria.IDCountry);
				param.Add("ZIPCode", criteria.ZIPCode);
			}

			param.Add("LoadAll", criteria.LoadAll);
			this.Fetch("pRegionTree_S", param, this.GetGetChildMethod());
		}

		protected override Func<DataMap, RegionTree> GetGetChildMethod()
		{
			return RegionTree.Get;
		}
		#endregion

		#region [Overrides]

		protected override void DataPortalFetch(object criteria)
		{
			Fetch((FetchCriteria)criteria);
		}
		#endregion

		#endregion
	}

}
