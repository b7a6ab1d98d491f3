/*
 * Holds the FlowStoreLocation rows that assign stock amounts to contact locations. The rows are
 * loaded through the pFlowStoreLocation_S procedure, either by document id or by a list of flow
 * ids. Loading happens directly when the code runs on the server and through DataPortal otherwise.
 * The bulk operations DeleteAll and PlaceAll, guarded by CanDeleteAll and CanPlaceAll, hold back
 * per-change notification while they loop and raise OnAmountChanged once at the end. Update saves
 * each row inside a collection-changed batch.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using VELVITO.Library.Core;

namespace VELVITO.Library.Store
{
	[Serializable]
	public sealed class FlowStoreLocationCollection : BusinessListBase<FlowStoreLocationCollection, FlowStoreLocation>
	{
		/// <summary>
		/// Because the field is NonSerialized, it comes back as false after deserialization, so
		/// suppression never survives a trip across the portal.
		/// </summary>
		[NonSerialized]
		private bool _suppressOnAmountChanged = false;
		/// <summary>
		/// _placed and _hasFlowUsage are set only by the Get overload that takes a list. _in is set
		/// there as well and is recomputed by Fetch.
		/// </summary>
		private bool _placed;
		private bool _hasFlowUsage;
		private bool _in;

		/// <summary>
		/// Notification is held back while every row deletes itself, and a single OnAmountChanged
		/// call follows the loop.
		/// </summary>
		public void DeleteAll()
		{
			this._suppressOnAmountChanged = true;

			foreach (FlowStoreLocation item in this)
			{
				item.DeleteSelf();
			}

			this._suppressOnAmountChanged = false;
			this.OnAmountChanged();
		}
		public bool CanDeleteAll()
		{
			if (this.Count > 0)
			{
				// int.MinValue means that no location is assigned. Rows can be deleted only when
				// every row is editable and already has a location. An empty list returns false.
				return this.All(p => !p.IsReadOnly && p.IDContactLocation != int.MinValue);
			}

			return false;
		}

		/// <summary>
		/// Returns at once while a bulk operation holds _suppressOnAmountChanged.
		/// </summary>
		internal void OnAmountChanged()
		{
			if (this._suppressOnAmountChanged)
				return;
		}
		public bool Placed => this._placed;
		public bool ToBePlaced => !this._placed;
		public bool HasFlowUsage => this._hasFlowUsage;
		public bool In => this._in;
		public bool InOrPlaced => _in || _placed;
		public bool OutAndToBePlaced => !_in && !_placed;

		/// <summary>
		/// When raiseOnAmountChanged is false, each row's own suppression flag is set around its
		/// two assignments, and no collection-level notification is raised. When it is true, only
		/// the collection flag is held during the loop, and OnAmountChanged is called once at the
		/// end.
		/// </summary>
		public void PlaceAll(int idContactLocation, bool raiseOnAmountChanged = false)
		{
			if (!raiseOnAmountChanged)
			{
				foreach (FlowStoreLocation item in this)
				{
					item._suppressOnAmountChanged = true;
					// The row takes its whole remaining amount. For example, an AmountLeft of 5
					// gives an Amount of 5.
					item.Amount = item.AmountLeft;
					item.IDContactLocation = idContactLocation;
					item._suppressOnAmountChanged = false;
				}
			}
			else
			{
				this._suppressOnAmountChanged = true;

				foreach (FlowStoreLocation item in this)
				{
					item.Amount = item.AmountLeft;
					item.IDContactLocation = idContactLocation;
				}

				this._suppressOnAmountChanged = false;
				this.OnAmountChanged();
			}
		}

		public bool CanPlaceAll()
		{
			if (this.Count > 0)
			{
				// Every row must be editable, unplaced (IDContactLocation is int.MinValue) and
				// have a non-negative AmountLeft. An empty list returns false.
				return this.All(p =>
					!p.IsReadOnly
					&& p.IDContactLocation == int.MinValue
					&& p.AmountLeft >= 0);
			}

			return false;
		}

		/// <summary>
		/// Builds a collection from rows already in memory, with no fetch. The three flags are
		/// taken directly from the arguments.
		/// </summary>
		public static FlowStoreLocationCollection Get(IEnumerable<FlowStoreLocation> listToAddSilent, bool placed, bool hasFlowUsage, bool input)
		{
			FlowStoreLocationCollection result = new FlowStoreLocationCollection();

			result._placed = placed;
			result._hasFlowUsage = hasFlowUsage;
			result._in = input;

			foreach (FlowStoreLocation item in listToAddSilent)
			{
				result.Add(item);
			}

			return result;
		}

		/// <summary>
		/// Fetches asynchronously, and the callback receives the result or the error.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<FlowStoreLocationCollection>> callback, int idDoc, bool inclBarCode)
		{
			DataPortal.BeginFetch(new Criteria(idDoc, inclBarCode), callback);
		}
		public static void Get(EventHandler<DataPortalResult<FlowStoreLocationCollection>> callback, int[] idFlowList, bool inclBarCode)
		{
			DataPortal.BeginFetch(new Criteria(idFlowList, inclBarCode), callback);
		}
		public static FlowStoreLocationCollection Get(int idDoc, bool inclBarCode)
		{
			return Get(new Criteria(idDoc, inclBarCode));
		}
		public static FlowStoreLocationCollection Get(int[] idFlowList, bool inclBarCode)
		{
			return Get(new Criteria(idFlowList, inclBarCode));
		}
		/// <summary>
		/// On the server the collection is filled in process. Elsewhere DataPortal.Fetch is used,
		/// which on the server side runs DataPortal_Fetch, so both paths end in Fetch.
		/// </summary>
		private static FlowStoreLocationCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				FlowStoreLocationCollection retVal = new FlowStoreLocationCollection();
				retVal.Fetch(criteria);
				return retVal;
			}
			else
			{
				return DataPortal.Fetch<FlowStoreLocationCollection>(criteria);
			}
		}

		#region Criteria
		/// <summary>
		/// Carries either a document id or a flow id list. The flow-list constructor sets IDDoc to
		/// int.MinValue, and Fetch uses that value to tell the two forms apart.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

			private static IPropertyInfo<int[]> IDFlowListProperty = RegisterProperty<int[]>(p => p.IDFlowList);

			private static IPropertyInfo<bool> InclBarCodeProperty = RegisterProperty<bool>(p => p.InclBarCode);
			public bool InclBarCode
			{
				get { return base.ReadProperty(InclBarCodeProperty); }
				private set { base.LoadProperty(InclBarCodeProperty, value); }
			}

			public int[] IDFlowList
			{
				get { return base.ReadProperty(IDFlowListProperty); }
				private set { base.LoadProperty(IDFlowListProperty, value); }
			}
			public int IDDoc
			{
				get { return base.ReadProperty(IDDocProperty); }
				private set { base.LoadProperty(IDDocProperty, value); }
			}

			public Criteria(int idDoc, bool inclBarCode)
			{
				this.IDDoc = idDoc;
				this.InclBarCode = inclBarCode;
			}

			public Criteria(int[] idFlowList, bool inclBarCode)
				: this(int.MinValue, inclBarCode)
			{
				this.IDFlowList = idFlowList;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{ }
		}
		#endregion

		private FlowStoreLocationCollection()
		{
			// Prevent direct creation
		}

		private FlowStoreLocationCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }

		private void Fetch(Criteria criteria)
		{
			DataMap dm = new DataMap(2);

			// A document id that is not int.MinValue is sent as IDDoc. Otherwise the flow id array
			// is sent as the IDFlowTable parameter.
			if (criteria.IDDoc != int.MinValue)
			{
				dm.Add((DataMapping)"IDDoc", criteria.IDDoc);
			}
			else
			{
				dm.Add((DataMapping)"IDFlowTable", criteria.IDFlowList);
			}

			dm.Add((DataMapping)"InclBarCode", criteria.InclBarCode);

			const string SPName = "pFlowStoreLocation_S";

			// The current language id is passed together with the lookup keys.
			dm.Add((DataMapping)"IDLanguage", LanguageSupport.GetIDLanguage());

			// FlowStoreLocation.Get is handed over as the factory that builds one row from each
			// result record.
			base.Fetch(SPName, dm, FlowStoreLocation.Get);

			// _in becomes true if any loaded row still has something left. For example, rows with
			// AmountLeft 0 and 3 give true, and an empty result gives false.
			this._in = this.Any(p => p.AmountLeft > 0);
		}

		/// <summary>
		/// The batch scope is disposed when the loop ends, even if an item's Update throws.
		/// </summary>
		internal void Update()
		{
			using (CollectionChangedBatch(false))
			{
				foreach (FlowStoreLocation item in this)
				{
					item.Update();
				}
			}
		}

		#region DataPortal_Fetch
		/// <summary>
		/// DataPortal entry point, which delegates so that the direct server path and the portal
		/// path share one Fetch.
		/// </summary>
		private void DataPortal_Fetch(Criteria criteria)
		{
			this.Fetch(criteria);
		}
		#endregion
	}
}
