/*
 * Holds a document's external-store flow items as a collection that also tracks the document id,
 * store and vehicle contact, and keeps its child items in step with them. The factory methods
 * build or fetch it through DataPortal, or locally when already running on the server. Fetch loads
 * rows from a stored procedure filtered by document, store, vehicle and language. Update deletes
 * removed items before saving the rest. The AddNew variants create items of a given external type
 * once the store and vehicle are set, choosing a contact location from the items already present,
 * and the summary methods turn items into "count × description" text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;
using VELVITO.Library.Store;
using System.ComponentModel;
using System.Collections;

namespace VELVITO.Library.Sale
{
	[Serializable()]
	public sealed partial class OrderOutFlowStoreExternalCollection : FlowItemRestStoreCollection<OrderOutFlowStoreExternalCollection, OrderOutFlowStoreExternal>
	{
		#region Pozice

		#region Criteria

		[Serializable()]
		private sealed partial class CreateCriteria : FlowItemCollection<OrderOutFlowStoreExternalCollection, OrderOutFlowStoreExternal>.CreateCriteria
		{
			private static IPropertyInfo<int> IDContactVehicleProperty = RegisterProperty<int>(p => ((CreateCriteria)p).IDContactVehicle);
			public int IDContactVehicle
			{
				get { return ReadProperty<int>(IDContactVehicleProperty); }
				private set { LoadProperty<int>(IDContactVehicleProperty, value); }
			}

			private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => ((CreateCriteria)p).IDStore);
			public int IDStore
			{
				get { return ReadProperty<int>(IDStoreProperty); }
				private set { LoadProperty<int>(IDStoreProperty, value); }
			}

			/// <summary>
			/// Serialization constructor; all restoring is left to the base and to OnSetState.
			/// </summary>
			private CreateCriteria(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}

		#endregion

		#region Konstrukce

		private OrderOutFlowStoreExternalCollection()
		{
			// Pro fungování továrních metod.
		}

		/// <summary>
		/// Serialization constructor; IDContactVehicle and IDStore are restored afterwards in
		/// OnSetState, not here.
		/// </summary>
		private OrderOutFlowStoreExternalCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Serializace

		/// <summary>
		/// IDContactVehicle and IDStore are plain auto-properties, so they are written here by
		/// hand; the keys must match those read in OnSetState.
		/// </summary>
		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);

			info.AddValue("IDContactVehicle", IDContactVehicle);
			info.AddValue("IDStore", IDStore);
		}

		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);

			// Each key is read only if present, so state written without it leaves the property at
			// its current value instead of throwing.
			SerializationInfoExtensions.NameSet si = info.GetNameSet();

			if (si.Contains("IDContactVehicle")) IDContactVehicle = info.GetValue<int>("IDContactVehicle");
			if (si.Contains("IDStore")) IDStore = info.GetValue<int>("IDStore");
		}

		#endregion

		#endregion

		#region Majetek

		/// <summary>
		/// Assigned only by Create, Fetch and OnSetState; int.MinValue means unset and makes AddNew
		/// throw and CanAddNew return false.
		/// </summary>
		public int IDContactVehicle { get; private set; }
		public int IDStore { get; private set; }
		/// <summary>
		/// The setter stores the id and pushes it to every item that is not a store descriptor
		/// source; assigning the value already held does nothing, so items are not touched.
		/// </summary>
		public override int IDDoc
		{
			get
			{
				return base.IDDoc;
			}

			set
			{
				if (_idDoc != value)
				{
					_idDoc = value;

					// Source items keep their own IDDoc, which is why HasDocOwnFlowItems compares
					// each item's IDDoc with the collection's.
					foreach (OrderOutFlowStoreExternal i in this.Where(i => !i.IsStoreDescriptorSource))
					{
						// The item's read-only guard is lifted only for this assignment, and its
						// previous flag is restored rather than cleared, so an item that already
						// had suppression on keeps it.
						bool suppressReadOnly = i.SuppressReadOnly;
						i.SuppressReadOnly = true;
						i.IDDoc = _idDoc;
						i.SuppressReadOnly = suppressReadOnly;
					}
				}
			}
		}

		/// <summary>
		/// True when a live item belongs to this document, or when a deleted item does and is not
		/// IsNew.
		/// </summary>
		public bool HasDocOwnFlowItems
		{
			get
			{
				// Read once into a local so both lambdas compare against the same value instead of
				// re-reading the property per item.
				int idDoc = IDDoc;
				return this.Any(i => i.IDDoc == idDoc) || DeletedList.Any(i => i.IDDoc == idDoc && !i.IsNew);
			}
		}

		/// <summary>
		/// Looks only at live items of the given type; unlike HasDocOwnFlowItems, the deleted list
		/// is ignored.
		/// </summary>
		public bool HasActualFlowItems(int idStoreExternalType)
		{
			int idDoc = IDDoc;
			return this.Any(i => i.IDDoc == idDoc && i.IDStoreExternalType == idStoreExternalType);
		}
		#endregion

		#region Provádění činnosti

		/// <summary>
		/// Each read opens a new batch through CollectionChangedBatch(true); the caller must
		/// dispose the returned object, typically in a using block, to end it.
		/// </summary>
		public IDisposable BatchBlock
		{
			get
			{
				return CollectionChangedBatch(true);
			}
		}

		/// <summary>
		/// Same conditions as the guards in AddNew(int) plus the read-only check, so callers can
		/// test first instead of catching the exceptions.
		/// </summary>
		public bool CanAddNew(int idStoreExternalType)
		{
			return !IsReadOnly && IDStore != int.MinValue && IDContactVehicle != int.MinValue && idStoreExternalType != int.MinValue;
		}

		/// <summary>
		/// Hides the base AddNew. The location is computed before Add, so the new item itself is
		/// not counted by GetFreeIDContactLocation or GetIDContactLocation.
		/// </summary>
		public new OrderOutFlowStoreExternal AddNew(int idStoreExternalType)
		{
			if (IDStore == int.MinValue)
				throw new InvalidOperationException("IDStore not set.");
			if (IDContactVehicle == int.MinValue)
				throw new InvalidOperationException("IDContactVehicle not set.");
			if (idStoreExternalType == int.MinValue)
				throw new ArgumentException("idStoreExternalType");

			OrderOutFlowStoreExternal result = OrderOutFlowStoreExternal.New(IDDoc, GetNewRowNumber(), Settings.UskladneniIDItem, Parent.IDUnitRole, Parent.IDTaxRule, Parent.VATDate, 1, IDStore, idStoreExternalType, IDContactVehicle);
			result.LoadProperties(GetIDContactLocation());
			Add(result);
			return result;
		}

		/// <summary>
		/// Async twin of AddNew(int): same guards, and the location is chosen after the item is
		/// created but before it is added.
		/// </summary>
		public new async Task<OrderOutFlowStoreExternal> AddNewAsync(int idStoreExternalType)
		{
			if (IDStore == int.MinValue)
				throw new InvalidOperationException("IDStore not set.");
			if (IDContactVehicle == int.MinValue)
				throw new InvalidOperationException("IDContactVehicle not set.");
			if (idStoreExternalType == int.MinValue)
				throw new ArgumentException("idStoreExternalType");
			

			OrderOutFlowStoreExternal result = await OrderOutFlowStoreExternal.NewAsync(IDDoc, GetNewRowNumber(), Settings.UskladneniIDItem, Parent.IDUnitRole, Parent.IDTaxRule, Parent.VATDate, 1, IDStore, idStoreExternalType, IDContactVehicle);
			
			result.LoadProperties(GetIDContactLocation());
			Add(result);
			return result;
		}

		/// <summary>
		/// Besides the plain checks, the source must be in this collection and must not be a store
		/// descriptor source.
		/// </summary>
		public bool CanAddNew(int idStoreExternalType, OrderOutFlowStoreExternal source)
		{
			return !IsReadOnly && IDStore != int.MinValue && IDContactVehicle != int.MinValue && idStoreExternalType != int.MinValue && source != null && !source.IsStoreDescriptorSource && Contains(source);
		}

		public OrderOutFlowStoreExternal AddNew(int idStoreExternalType, OrderOutFlowStoreExternal source)
		{
			if (IDStore == int.MinValue)
				throw new InvalidOperationException("IDStore not set.");
			if (IDContactVehicle == int.MinValue)
				throw new InvalidOperationException("IDContactVehicle not set.");
			if (idStoreExternalType == int.MinValue)
				throw new ArgumentException("idStoreExternalType");
			if (source == null)
				throw new ArgumentNullException("source");

			OrderOutFlowStoreExternal result = OrderOutFlowStoreExternal.New(IDDoc, GetNewRowNumber(), Settings.UskladneniIDItem, Parent.IDUnitRole, Parent.IDTaxRule, Parent.VATDate, 1, IDStore, idStoreExternalType, IDContactVehicle);

			// If the new item is not store-external, or the source is, the usual
			// GetIDContactLocation applies. Otherwise a free location is preferred. Failing that,
			// a source without a location lets the fallback pick one, while a source with a
			// location leaves the new item with int.MinValue. Example: free location 5 gives 5; no
			// free one and a source at 7 gives int.MinValue.
			int idContactLocation;
			if (!result.IsStoreExternalType || source.IsStoreExternalType)
				idContactLocation = GetIDContactLocation();
			else
			{
				int freeIDContactLocation = GetFreeIDContactLocation();
				idContactLocation = freeIDContactLocation != int.MinValue ?
					freeIDContactLocation :
					source.IDContactLocation == int.MinValue ?
						GetIDContactLocation() :
						int.MinValue;
			}

			// The chosen location is handed over together with the source, again before Add, so
			// the new item does not skew the location grouping.
			result.LoadProperties(source, idContactLocation);
			Add(result);
			return result;
		}

		/// <summary>
		/// Async twin of AddNew(int, source), with the same location rules, applied after the
		/// await.
		/// </summary>
		public async Task<OrderOutFlowStoreExternal> AddNewAsync(int idStoreExternalType, OrderOutFlowStoreExternal source)
		{
			if (IDStore == int.MinValue)
				throw new InvalidOperationException("IDStore not set.");
			if (IDContactVehicle == int.MinValue)
				throw new InvalidOperationException("IDContactVehicle not set.");
			if (idStoreExternalType == int.MinValue)
				throw new ArgumentException("idStoreExternalType");
			if (source == null)
				throw new ArgumentNullException("source");
			
			OrderOutFlowStoreExternal result = await OrderOutFlowStoreExternal.NewAsync(IDDoc, GetNewRowNumber(), Settings.UskladneniIDItem, Parent.IDUnitRole, Parent.IDTaxRule, Parent.VATDate, 1, IDStore, idStoreExternalType, IDContactVehicle);

			int idContactLocation;
			if (!result.IsStoreExternalType || source.IsStoreExternalType)
				idContactLocation = GetIDContactLocation();
			else
			{
				int freeIDContactLocation = GetFreeIDContactLocation();
				idContactLocation = freeIDContactLocation != int.MinValue ?
					freeIDContactLocation :
					source.IDContactLocation == int.MinValue ?
						GetIDContactLocation() :
						int.MinValue;
			}

			result.LoadProperties(source, idContactLocation);
			Add(result);
			return result;
		}

		public bool CanSetDiscTypeCodes(OrderOutFlowStoreExternal source)
		{
			// A null source yields false through the null-conditional, so SetDiscTypeCodes then
			// returns without effect.
			return !String.IsNullOrEmpty(source?.DiscTypeCode);
		}

		public bool HasEmptyDiscTypeCodeItems(OrderOutFlowStoreExternal source)
		{
			// Nullable, so a null source gives null, which equals no item's type and makes the
			// result false. Uses the same filter as SetDiscTypeCodes, so it predicts whether that
			// call would change anything.
			int? idStoreExternalType = source?.IDStoreExternalType;
			return this.Any(i => i != source && i.IDStoreExternalType == idStoreExternalType && !i.IsStoreDescriptorSource && String.IsNullOrEmpty(i.DiscTypeCode));
		}

		/// <summary>
		/// Only items of the source's type that are not descriptor sources and have an empty code
		/// receive it; codes already set are kept, and the source itself is skipped by reference.
		/// </summary>
		public void SetDiscTypeCodes(OrderOutFlowStoreExternal source)
		{
			if (!CanSetDiscTypeCodes(source))
				return;

			string discTypeCode = source.DiscTypeCode;
			int idStoreExternalType = source.IDStoreExternalType;
			foreach (OrderOutFlowStoreExternal i in this.Where(
				i => i != source && i.IDStoreExternalType == idStoreExternalType && !i.IsStoreDescriptorSource && String.IsNullOrEmpty(i.DiscTypeCode)))
			{
				i.DiscTypeCode = discTypeCode;
			}
		}

		public bool HasEmptyIDContactLocationItems(OrderOutFlowStoreExternal source)
		{
			// Filters on type 10 regardless of the source's own type; a null source just excludes
			// no item.
			return this.Any(i => i != source && i.IDStoreExternalType == 10 && !i.IsStoreDescriptorSource && i.IDContactLocation == int.MinValue);
		}

		public bool CanSetIDContactLocations(OrderOutFlowStoreExternal source)
		{
			return source != null && source.IDContactLocation != int.MinValue;
		}

		/// <summary>
		/// Copies the source's location to the type 10 non-source items still without one; items
		/// that already have a location keep it.
		/// </summary>
		public void SetIDContactLocations(OrderOutFlowStoreExternal source)
		{
			if (!CanSetIDContactLocations(source))
				return;

			int idContactLocation = source.IDContactLocation;
			foreach (OrderOutFlowStoreExternal i in this.Where(
				i => i != source && i.IDStoreExternalType == 10 && !i.IsStoreDescriptorSource && i.IDContactLocation == int.MinValue))
			{
				i.IDContactLocation = idContactLocation;
			}
		}

		/// <summary>
		/// Vrátí první ID lokace pozic deklarovaných jako IsStoreExternalType == true,
		/// u které převažují zdrojové pozice nad ostatními.
		/// </summary>
		public int GetFreeIDContactLocation()
		{
			// Groups located store-external items by location, scoring +1 for each descriptor
			// source and -1 for each other item, then takes the first group with a positive score
			// in order of first appearance. Example: location 3 with two sources and one other
			// item scores 1 and is returned; location 4 with one of each scores 0 and is skipped.
			// Returns int.MinValue when none qualifies.
			return
				this
				.Where(i => i.IsStoreExternalType && i.IDContactLocation != int.MinValue)
				.GroupBy(i => i.IDContactLocation)
				.Select(i => new
				{
					IDContactLocation = i.Key,
					Count = i.Sum(g => g.IsStoreDescriptorSource ? 1 : -1),
				})
				.Where(i => i.Count > 0)
				.FirstOrDefault()
				?.IDContactLocation ?? int.MinValue;
		}

		/// <summary>
		/// Vrátí ID lokace z GetFreeIDContactLocation, jinak ID lokace první pozice, která lokaci má.
		/// </summary>
		public int GetIDContactLocation()
		{
			int idContactLocation = GetFreeIDContactLocation();
			if (idContactLocation != int.MinValue)
				return idContactLocation;
			
			// The fallback ignores type and source flag, taking the first item in collection order
			// that has any location.
			return 
				this
				.Where(i => i.IDContactLocation != int.MinValue)
				.FirstOrDefault()
				?.IDContactLocation ?? int.MinValue;
		}


		/// <summary>
		/// Non-source items of the type, trimmed descriptions grouped and counted, joined with ";
		/// ". Example: three items "A" and one "B" give "3 × A; 1 × B". Trimming merges texts that
		/// differ only in surrounding spaces.
		/// </summary>
		public string GetPneuDescriptionSummary(int idStoreExternalType)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			IEnumerable<string> itemCounts =
				this
				.Where(i => i.IDStoreExternalType == idStoreExternalType && !i.IsStoreDescriptorSource)
				.Select(i => i.PneuDescription.Trim())
				.GroupBy(i => i)
				.Select(i => i.Count().ToString(ci) + " × " + i.Key);
			return String.Join("; ", itemCounts);
		}

		/// <summary>
		/// Same grouping as GetPneuDescriptionSummary, but over DiscDescription.
		/// </summary>
		public string GetDiscDescriptionSummary(int idStoreExternalType)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			IEnumerable<string> itemCounts =
				this
				.Where(i => i.IDStoreExternalType == idStoreExternalType && !i.IsStoreDescriptorSource)
				.Select(i => i.DiscDescription.Trim())
				.GroupBy(i => i)
				.Select(i => i.Count().ToString(ci) + " × " + i.Key);
			return String.Join("; ", itemCounts);
		}

		/// <summary>
		/// Unlike the description summaries, pending descriptor sources are included. Each line is
		/// the season shortcut, dimension, a space and brand model, trimmed; a season entry not
		/// found in the dial gives a null code and so no prefix. Lines are joined with newlines.
		/// </summary>
		public string GetSimpleSummary(int idStoreExternalType)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			IDial seasonDial = GetContainerDial("ItemSeasonDialX");
			IEnumerable<string> itemCounts =

				this
				.Where(i => i.IDStoreExternalType == idStoreExternalType && (!i.IsStoreDescriptorSource || i.IsStoreDescriptorPending))
				.Select(i => (
						(GetSeasonShortcut(seasonDial.GetEntry("ID", i.IDSeason)?.Code) + i.PneuDimension + " " + i.PneuBrandModel)
						.Trim()
					)
				)
				.GroupBy(i => i)
				.Select(i => i.Count().ToString(ci) + " × " + i.Key);

			return String.Join(Environment.NewLine, itemCounts);
		}

		public string GetStoreLocationSummary(int idStoreExternalType)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			IDial seasonDial = GetContainerDial("ItemSeasonDialX");
			ContactLocationDial contactLocationDial = (ContactLocationDial)GetContainerDial("ContactLocationDialX");

			// Grouping by an anonymous type compares description and location together, so
			// identical texts at different locations stay on separate lines.
			IEnumerable<string> itemCounts =

				this
				.Where(i => i.IDStoreExternalType == idStoreExternalType && (!i.IsStoreDescriptorSource || i.IsStoreDescriptorPending))
				.Select(i => new
					{
						Description = (GetSeasonShortcut(seasonDial.GetEntry("ID", i.IDSeason)?.Code) + i.PneuDimension + " " + i.PneuBrandModel)
							.Trim(),

						i.IDContactLocation,
					}
				)
				.GroupBy(i => i)
				.Select(i =>
					{
						int idContactLocation = i.Key.IDContactLocation;
						// A missing location entry gives an empty code, and then no prefix or
						// space is added. Example: code "A1" with two matching items gives "A1 2 ×
						// " followed by the description.
						string contactLocationCode = (contactLocationDial.GetEntry("ID", idContactLocation)?.Code ?? String.Empty);
						return
							contactLocationCode +
							(String.IsNullOrEmpty(contactLocationCode) ? String.Empty : " ") +
							i.Count().ToString(ci) + " × " + i.Key.Description;
					}
				);

			return String.Join(Environment.NewLine, itemCounts);
		}

		/// <summary>
		/// Each item becomes season display text, brand model, dimension and a disc part, with
		/// empty parts dropped and the rest joined with ", ". With no disc type the disc part is
		/// the only-tyre resource text; with a wheel cover it is the code plus " + " and the
		/// wheel-cover resource text. Groups are joined with "; ".
		/// </summary>
		public string GetDetailedSummary(int idStoreExternalType)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			IDial seasonDial = GetContainerDial("ItemSeasonDialX");
			IDial discTypeDial = GetContainerDial("ItemDiscTypeDialX");
			IEnumerable<string> itemCounts =

				this
				.Where(i => i.IDStoreExternalType == idStoreExternalType && !i.IsStoreDescriptorSource)
				.Select(i => new
					{
						SeasonCode = (i.IDSeason == int.MinValue ? null : seasonDial.GetEntry("ID", i.IDSeason))?.DisplayText ?? String.Empty,
						DiscTypeCode = (String.IsNullOrEmpty(i.DiscTypeCode) ? null : discTypeDial.GetEntry("Code", i.DiscTypeCode))?.DisplayText ?? String.Empty,
						i.PneuBrandModel,
						i.PneuDimension,
						i.HasWheelCover,
						OrderOutFlowStoreExternal = i,
					}
				)
				.Select(i => new
					{
						ItemDescription = String.Join(", ",
							new []
							{
								i.SeasonCode, i.PneuBrandModel, i.PneuDimension,
								String.IsNullOrEmpty(i.DiscTypeCode) ?
									Resources.OrderOutFlowStoreExternal_OnlyPneu :
									i.HasWheelCover ? i.DiscTypeCode + " + " + Resources.OrderOutFlowStoreExternal_HasWheelCover : i.DiscTypeCode,
							}
							.Where(d => !String.IsNullOrEmpty(d))
						),

						OrderOutFlowStoreExternal = i.OrderOutFlowStoreExternal,
					}
				)
				.GroupBy(i => i.ItemDescription)
				.Select(g =>
					{
						IEnumerable<string> treadDepth =
							g
							.Where(i => i.OrderOutFlowStoreExternal.TreadDepth != decimal.MinValue)
							.Select(i => i.OrderOutFlowStoreExternal.TreadDepth.ToString("N0", ci));
						// Each item with a tread depth adds one value, without deduplication,
						// formatted as N0 in invariant culture. Example: depths 5 and 6 give ", 5,
						// 6 mm"; if no item has a depth, nothing is appended.
						string extension = treadDepth.Any() ? ", " + String.Join(", ", treadDepth) + " mm" : String.Empty;
						return g.Count().ToString(ci) + " × " + g.Key + extension;
					}
				);

			return String.Join("; ", itemCounts);
		}

		/// <summary>
		/// Only "LL" and "Z" produce a prefix, their first letter ("L" and "Z"); any other code,
		/// including null, falls to default and yields an empty string.
		/// </summary>
		private string GetSeasonShortcut(string code)
		{
			switch (code)
			{
				case "LL":
				case "Z":
					return code.Substring(0, 1);

				default:
					return String.Empty;
			}
		}

		#endregion

		#region Správa kolekce

		/// <summary>
		/// Each pass takes the first item. Sources are removed completely; the others go through
		/// DeleteFlow. Each branch must take this[0] out of the collection, or the loop never ends.
		/// base.ClearItems then runs on an empty list.
		/// </summary>
		protected override void ClearItems()
		{
			while (this.Count > 0)
			{
				OrderOutFlowStoreExternal i = this[0];

				if (i.IsStoreDescriptorSource)
					RemoveFlowCompletely(i);
				else
					i.DeleteFlow();
			}

			base.ClearItems();
		}

		#endregion

		#region Tovární metody

		/// <summary>
		/// Passes int.MinValue as the vehicle contact, so the new collection starts with
		/// IDContactVehicle unset.
		/// </summary>
		public static OrderOutFlowStoreExternalCollection New(int idDoc, int idStore)
		{
			return New(new OrderOutFlowStoreExternalCollection.CreateCriteria(idDoc, idStore, int.MinValue));
		}

		/// <summary>
		/// On the server the instance is built and Create runs directly; elsewhere the request goes
		/// through DataPortal.Create.
		/// </summary>
		private static OrderOutFlowStoreExternalCollection New(CreateCriteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				OrderOutFlowStoreExternalCollection result = new OrderOutFlowStoreExternalCollection();
				result.Create(criteria);
				return result;
			}
			else
				return DataPortal.Create<OrderOutFlowStoreExternalCollection>(criteria);
		}

		public static Task<OrderOutFlowStoreExternalCollection> NewAsync(int idDoc, int idStore)
		{
			// Unlike New, this always goes through DataPortal, whatever the execution location.
			return DataPortal.CreateAsync<OrderOutFlowStoreExternalCollection>(new OrderOutFlowStoreExternalCollection.CreateCriteria(idDoc, idStore, int.MinValue));
		}

		public static void Get(EventHandler<DataPortalResult<OrderOutFlowStoreExternalCollection>> callback, int idDoc, int idStore, int idContactVehicle)
		{
			// Callback form; the result arrives through the handler instead of a return value.
			DataPortal.BeginFetch<OrderOutFlowStoreExternalCollection>(new OrderOutFlowStoreExternalCollection.CreateCriteria(idDoc, idStore, idContactVehicle), callback);
		}

		public static OrderOutFlowStoreExternalCollection Get(int idDoc, int idStore, int idContactVehicle)
		{
			return Get(new OrderOutFlowStoreExternalCollection.CreateCriteria(idDoc, idStore, idContactVehicle));
		}

		/// <summary>
		/// Same server/client split as the synchronous New.
		/// </summary>
		private static OrderOutFlowStoreExternalCollection Get(CreateCriteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				OrderOutFlowStoreExternalCollection result = new OrderOutFlowStoreExternalCollection();
				result.Fetch(criteria);
				return result;
			}
			else
				return DataPortal.Fetch<OrderOutFlowStoreExternalCollection>(criteria);
		}

		public static Task<OrderOutFlowStoreExternalCollection> GetAsync(int idDoc, int idStore, int idContactVehicle)
		{
			return DataPortal.FetchAsync<OrderOutFlowStoreExternalCollection>(new OrderOutFlowStoreExternalCollection.CreateCriteria(idDoc, idStore, idContactVehicle));
		}

		#endregion

		#region Datová vrstva

		protected override Func<DataMap, OrderOutFlowStoreExternal> GetGetChildMethod()
		{
			// Tells the base how to build each child from a DataMap row.
			return OrderOutFlowStoreExternal.Get;
		}

		/// <summary>
		/// The base runs first; then the two ids that only this criteria carries are copied onto
		/// the collection.
		/// </summary>
		protected override void Create(FlowCollection<OrderOutFlowStoreExternalCollection, OrderOutFlowStoreExternal>.CreateCriteria criteriaBase)
		{
			base.Create(criteriaBase);

			OrderOutFlowStoreExternalCollection.CreateCriteria criteria = (OrderOutFlowStoreExternalCollection.CreateCriteria)criteriaBase;

			IDContactVehicle = criteria.IDContactVehicle;
			IDStore = criteria.IDStore;
		}

		protected override void Fetch(FlowCollection<OrderOutFlowStoreExternalCollection, OrderOutFlowStoreExternal>.CreateCriteria criteriaBase)
		{
			base.Fetch(criteriaBase);

			OrderOutFlowStoreExternalCollection.CreateCriteria criteria = (OrderOutFlowStoreExternalCollection.CreateCriteria)criteriaBase;
			
			// A negative document id is sent as int.MinValue. Example: -3 becomes int.MinValue,
			// while 0 and positive ids pass through unchanged.
			DataMap dataMap = new DataMap(4)
			{
				{ "IDDoc", criteria.IDDoc < 0 ? int.MinValue : criteria.IDDoc },
				{ "IDStore", criteria.IDStore },
				{ "IDContactVehicle", criteria.IDContactVehicle },
				{ "IDLanguage", LanguageSupport.GetIDLanguage() },
			};

			Fetch("pOrderOutExternalFlowStore_S", dataMap, OrderOutFlowStoreExternal.Get, -1);

			// The ids are copied only after the rows are loaded.
			IDContactVehicle = criteria.IDContactVehicle;
			IDStore = criteria.IDStore;
		}

		/// <summary>
		/// Inside a CollectionChangedBatch(false) block, deleted items are removed first.
		/// DeletedList is cleared only after its loop, because clearing it while enumerating would
		/// throw. Then every remaining item saves itself.
		/// </summary>
		public override void Update()
		{
			using (CollectionChangedBatch(false))
			{
				foreach (OrderOutFlowStoreExternal i in DeletedList)
					i.DeleteSelf();
				DeletedList.Clear();

				foreach (OrderOutFlowStoreExternal i in this)
					i.Update();
			}
		}

		#endregion
	}
}
