using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Business.FieldManager;
using VELVITO.Library.Core;

namespace VELVITO.Library.Item
{
	/// <summary>
	/// Represents a collection of <see cref="HierarchySelect"/> items.
	/// </summary>
	[Serializable()]
	public sealed partial class HierarchySelectCollection
		: HierarchySelectBaseCollection<HierarchySelectCollection, HierarchySelect>
	{
		#region properties
		private bool _canSetAddRoot;
		private bool _canAddRoot;
		/// <summary>
		/// Defaults to true so that, unless turned off, selecting a child also selects its parent
		/// in cascade mode.
		/// </summary>
		private bool _autoSelectParent = true;
		/// <summary>
		/// Gets or sets a value indicating whether selected child will auto-select parent.
		/// </summary>
		public bool AutoSelectParent
		{
			get { return _autoSelectParent; }
			set
			{
				// Raises PropertyChanged only on a real change, so rebinding does not fire
				// repeated notifications.
				if (_autoSelectParent != value)
				{
					_autoSelectParent = value;
					OnPropertyChanged(nameof(AutoSelectParent));
				}
			}
		}
		/// <summary>
		/// Gets a value indicating whether it is possible to add root catalog node (to the bindelist).
		/// </summary>
		public bool IsAddRootReadOnly { get { return !_canSetAddRoot; } }
		/// <summary>
		/// Gets or sets a value indicating whether it is possible to add root catalog node (to the bindelist).
		/// </summary>
		public bool CanAddRoot
		{
			get { return _canAddRoot; }
			set
			{
				if (_canAddRoot != value)
				{
					_canAddRoot = value;
					OnPropertyChanged(nameof(CanAddRoot));
				}
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Gets the id of catalog root item.
		/// </summary>
		public int RootIDItem()
		{
			// The root is the node whose IDParent is int.MinValue; if no such node is loaded,
			// int.MinValue is returned as "no root".
			HierarchySelect root = this.FirstOrDefault(i => i.IDParent == int.MinValue);
			if (root == null)
				return int.MinValue;
			return root.ID;
		}
		#endregion

		#region IItemContainer
		/// <summary>
		/// Gets the items that should actually be bound.
		/// </summary>
		public override List<ItemData> ItemData
		{
			get
			{
				List<ItemData> result = new List<ItemData>();
			
				// Only selected nodes are bound; the root itself is skipped unless CanAddRoot is
				// set.
				foreach (HierarchySelect t in this.Where(t => t.IsSelected && (CanAddRoot || t.IDParent != int.MinValue)))
				{
					// When the root is not added, children of the root get int.MinValue as parent
					// so they bind as top-level items; for example a node with IDParent 5 under
					// root 5 binds with no parent.
					result.Add(new ItemData(
						t.ID,
						CanAddRoot ? t.IDParent : t.IDParent != this.RootIDItem() ? t.IDParent : int.MinValue,
						t.IDObjectType, t.IDCatalog, t.IDHierarchyRole, t.IDHierarchyType,
						t.HierarchySelectCode, t.Name, t.FullCode, t.FullName, t.IDIcon, int.MinValue));
				}
				
				return result;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Shows the items that come from one of the supplied item ids.
		/// </summary>
		public void ApplyFilter(List<int> filteredItemIDs)
		{
			// reset first, otherwise we might keep some removed items
			// and remove other items that could not really be filtered out
			using (CollectionChangedBatch(true))
			{
				// Restores previously filtered items first, so each call filters the full tree
				// rather than what an earlier filter left.
				ClearFilterCore();

				// find all items without children
				HierarchySelect[] itemsAtLevel = this.Where(i =>
					!this.Any(ii => ii.IDParent == i.ID)).ToArray();

				// Walks up from the leaves one level per pass; stops once the id list is empty or
				// no nodes remain at the current level.
				while (filteredItemIDs.Count > 0 && itemsAtLevel.Count() > 0)
				{
					// remove items that could be filtered out
					foreach (HierarchySelect i in
						itemsAtLevel.Where(i => !filteredItemIDs.Contains(i.ID) && !i.HasChildNodes).ToArray())
					{
						// Removed items are kept so ClearFilterCore can put them back; the
						// Contains check prevents adding one twice.
						if (!_filteredItems.Contains(i))
							_filteredItems.Add(i);
						Remove(i);
					}

					// go to next level of items
					itemsAtLevel = this.Where(i =>
						itemsAtLevel.Any(ii => ii.IDParent == i.ID)).ToArray();
				}
			}
		}
		/// <summary>
		/// Clears item filter.
		/// </summary>
		public void ClearFilter()
		{
			// Nothing to restore means no batch is opened and no change notifications are raised.
			if (_filteredItems?.Count > 0)
			{
				using (CollectionChangedBatch(true))
				{
					ClearFilterCore();
				}
			}
		}
		#endregion

		#region private methods
		private void ClearFilterCore()
		{
			if (_filteredItems?.Count > 0)
			{
				foreach (HierarchySelect i in _filteredItems)
					Add(i);
				_filteredItems.Clear();

				FillTreeInfo();
			}
		}
		#endregion

		#region static
		/// <summary>
		/// Returns a new empty instance of <see cref="HierarchySelectCollection"/> collection.
		/// </summary>
		public static HierarchySelectCollection Empty()
		{
			return new HierarchySelectCollection();
		}
		/// <summary>
		/// Asynchronously retrieves a list of items in the catalog.
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="idCatalog"></param>
		/// <param name="idHierachyRole"></param>
		/// <param name="idItemFilter"></param>
		/// <param name="canSetAddRoot"></param>
		/// <param name="autoSelectParent"></param>
		/// <param name="maxLevel">Maximum level to load. Int32.MinValue if all level should be loaded.</param>
		/// <param name="selectionMode"></param>
		public static void Get(EventHandler<DataPortalResult<HierarchySelectCollection>> callback, int idCatalog, int idHierachyRole, int idItemFilter = int.MinValue, bool canSetAddRoot = false, bool autoSelectParent = true, int maxLevel = int.MinValue, DialSelectionMode selectionMode = DialSelectionMode.Cascade)
		{
			// Callback style: the result or error arrives through the supplied handler rather than
			// a return value.
			DataPortal.BeginFetch<HierarchySelectCollection>(
				new Criteria(idCatalog, idHierachyRole, idItemFilter, canSetAddRoot, autoSelectParent, maxLevel, selectionMode), callback);
		}
		/// <summary>
		/// Synchronously retrieves a list of items in the catalog.
		/// </summary>
		/// <param name="idCatalog"></param>
		/// <param name="idHierachyRole"></param>
		/// <param name="idItemFilter"></param>
		/// <param name="canSetAddRoot"></param>
		/// <param name="autoSelectParent"></param>
		/// <param name="maxLevel">Maximum level to load. Int32.MinValue if all level should be loaded.</param>
		/// <param name="selectionMode"></param>
		/// <returns></returns>
		public static HierarchySelectCollection Get(int idCatalog, int idHierachyRole, int idItemFilter = int.MinValue, bool canSetAddRoot = false, bool autoSelectParent = true, int maxLevel = int.MinValue, DialSelectionMode selectionMode = DialSelectionMode.Cascade)
		{
			Criteria criteria = new Criteria(idCatalog, idHierachyRole, idItemFilter, canSetAddRoot, autoSelectParent, maxLevel, selectionMode);
			return Get(criteria);
		}
		/// <summary>
		/// Synchronously retrieves a list of all items in a catalog.
		/// </summary>
		private static HierarchySelectCollection Get(Criteria criteria)
		{
			// Same server versus client split as CatalogDial.Get.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				HierarchySelectCollection result = new HierarchySelectCollection();
				result.Fetch(criteria);
				return result;
			}
			else
			{
				return DataPortal.Fetch<HierarchySelectCollection>(criteria);
			}
		}
		/// <summary>
		/// Initiates asynchronous retrieval of a list of all items in a catalog.
		/// </summary>
		/// <param name="idCatalog"></param>
		/// <param name="idHierachyRole"></param>
		/// <param name="idItemFilter"></param>
		/// <param name="canSetAddRoot"></param>
		/// <param name="autoSelectParent"></param>
		/// <param name="maxLevel">Maximum level to load. Int32.MinValue if all level should be loaded.</param>
		/// <param name="selectionMode"></param>
		/// <returns></returns>
		public static Task<HierarchySelectCollection> GetAsync(int idCatalog, int idHierachyRole, int idItemFilter = int.MinValue, bool canSetAddRoot = false, bool autoSelectParent = true, int maxLevel = int.MinValue, DialSelectionMode selectionMode = DialSelectionMode.Cascade)
		{
			Criteria criteria = new Criteria(idCatalog, idHierachyRole, idItemFilter, canSetAddRoot, autoSelectParent, maxLevel, selectionMode);
			// Always goes through the data portal, even on the server.
			return DataPortal.FetchAsync<HierarchySelectCollection>(criteria);
		}
		#endregion

		#region private ctor
		private HierarchySelectCollection() { }

		private HierarchySelectCollection(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		#endregion

		#region serialization
		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
			// These flags are not registered properties, so they are written and read here by
			// hand; names must match in OnGetState and OnSetState.
			info.AddValue("_autoSelectParent", _autoSelectParent);
			info.AddValue("_canAddRoot", _canAddRoot);
			info.AddValue("_canSetAddRoot", _canSetAddRoot);
		}
		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			_autoSelectParent = info.GetValue<bool>("_autoSelectParent");
			_canAddRoot = info.GetValue<bool>("_canAddRoot");
			_canSetAddRoot = info.GetValue<bool>("_canSetAddRoot");
		}
		protected override void OnDeserialized()
		{
			base.OnDeserialized();
			// _filteredItems is not serialized, so it comes back as null and is recreated here;
			// filters applied before serialization cannot be cleared afterwards.
			_filteredItems = new List<HierarchySelect>();
		}
		protected override Func<DataMap, HierarchySelect> GetGetChildMethod()
		{
			return HierarchySelect.Get;
		}
		#endregion
	}

	public sealed partial class HierarchySelectCollection
		: HierarchySelectBaseCollection<HierarchySelectCollection, HierarchySelect>
	{
		#region properties
		/// <summary>
		/// Kept out of serialization; see OnDeserialized.
		/// </summary>
		[NonSerialized()]
		private List<HierarchySelect> _filteredItems = new List<HierarchySelect>();
		#endregion

		#region DataPortal_Fetch
		private void Fetch(Criteria criteria)
		{
			// The flags are copied from the criteria before loading so they are in place when the
			// nodes are added.
			_canSetAddRoot = criteria.CanSetAddRoot;
			_autoSelectParent = criteria.AutoSelectParent;
			SelectionMode = criteria.SelectionMode;

			// prepare the map with all properties we need to load the object
			DataMap map = new DataMap()
			{
				{ nameof(criteria.IDCatalog), criteria.IDCatalog },
				{ nameof(criteria.IDHierarchyRole), criteria.IDHierarchyRole },
				{ nameof(criteria.IDItemFilter), criteria.IDItemFilter },
				{ nameof(criteria.MaxLevel), criteria.MaxLevel },
				{ "IDLanguage", LanguageSupport.GetIDLanguage() }
			};
			// Each row of the stored procedure result becomes one HierarchySelect node.
			Fetch("pHierarchySelect_S", map, HierarchySelect.Get);
		}
		#endregion

		#region ICriteria
		protected override void DataPortalFetch(object criteria)
		{
			// The data portal passes the criteria as object; only this Criteria type is accepted
			// here.
			Fetch((Criteria)criteria);
		}
		/// <summary>
		/// Implements a criteria class to search the object information.
		/// </summary>
		[Serializable()]
		private new sealed class Criteria
			: HierarchySelectBaseCollection<HierarchySelectCollection, HierarchySelect>.HierarchySelectBaseCriteria
		{
			#region properties
			/// <summary>
			/// ID of catalog item that should be use to filter the catalog.
			/// </summary>
			public int IDItemFilter
			{
				get { return ReadProperty(IDItemFilterProperty); }
				private set { LoadProperty(IDItemFilterProperty, value); }
			}
			/// <summary>
			/// Get whether it is possible to add root catalog node (to the bindelist) or not.
			/// </summary>
			public bool CanSetAddRoot
			{
				get { return ReadProperty(CanSetAddRootProperty); }
				private set { LoadProperty(CanSetAddRootProperty, value); }
			}
			/// <summary>
			/// Get value indicating whether a selected child will auto-select the parent or not.
			/// </summary>
			public bool AutoSelectParent
			{
				get { return ReadProperty(AutoSelectParentProperty); }
				private set { LoadProperty(AutoSelectParentProperty, value); }
			}
			/// <summary>
			/// Maximum level to load. Int32.MinValue if all level should be loaded.
			/// </summary>
			public int MaxLevel
			{
				get { return ReadProperty(MaxLevelProperty); }
				private set { LoadProperty(MaxLevelProperty, value); }
			}
			/// <summary>
			/// Get selection mode used.
			/// </summary>
			public DialSelectionMode SelectionMode
			{
				get { return ReadProperty(SelectionModeProperty); }
				private set { LoadProperty(SelectionModeProperty, value); }
			}
			#region property definitions
			private readonly static
				IPropertyInfo<int> IDItemFilterProperty = RegisterProperty<int>(p => ((Criteria)p).IDItemFilter);
			private readonly static
				IPropertyInfo<bool> CanSetAddRootProperty = RegisterProperty<bool>(p => ((Criteria)p).CanSetAddRoot);
			private readonly static
				IPropertyInfo<bool> AutoSelectParentProperty = RegisterProperty<bool>(p => ((Criteria)p).AutoSelectParent);
			private readonly static
				IPropertyInfo<int> MaxLevelProperty = RegisterProperty<int>(p => ((Criteria)p).MaxLevel);
			private readonly static
				IPropertyInfo<DialSelectionMode> SelectionModeProperty = RegisterProperty<DialSelectionMode>(p => ((Criteria)p).SelectionMode);
			#endregion
			#endregion

			#region ctor
			public Criteria(int idCatalog, int idHierachyRole, int idItemFilter, bool canSetAddRoot, bool autoSelectParent, int maxLevel, DialSelectionMode selectionMode)
				: base(idCatalog, idHierachyRole, int.MinValue)
			{
				IDItemFilter = idItemFilter;
				CanSetAddRoot = canSetAddRoot;
				AutoSelectParent = autoSelectParent;
				MaxLevel = maxLevel;
				SelectionMode = selectionMode;
			}

			private Criteria(int idCatalog, int idHierarchyRole, int idHierarchyFilter = int.MinValue)
				: base(idCatalog, idHierarchyRole, idHierarchyFilter) { }
			#endregion

			private Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context) { }

		}
		#endregion
	}
}
