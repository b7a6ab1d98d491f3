/*
 * Holds an item's default unit together with the item's unit list, plus the measure and bar codes
 * that belong to that unit, and loads, edits and saves them as one child object. The factory
 * methods build a Criteria. On the server they call Create or Fetch directly; elsewhere they go
 * through DataPortal, which reaches DataPortalCreate or DataPortalFetch. Fetch loads the unit
 * collection first and takes DefaultUnit from it, so the measure and bar codes can be keyed by
 * that unit. DefaultUnit and IsReadOnly are pushed down into the child objects when set. Update
 * saves each child in turn inside the transaction opened by DataPortalUpdate.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Validation;

namespace VELVITO.Library.Item
{
	/// <summary>
	/// ItemUnitDefault (editable Child object).<br/>
	/// This is a generated <see cref="ItemUnitDefault"/> business object.
	/// </summary>
	[Serializable]
	public sealed class ItemUnitDefault : AvalancheX.BusinessBase<ItemUnitDefault>, ILogChange  // ItemUnitDefault
	{
		#region Properties and Methods

		#region Properties

		/// <summary>
		/// IDItem is registered as the key field, and it is the id that Update copies into every
		/// child before saving it.
		/// </summary>
		private static readonly IPropertyInfo<Int32> IDItemProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<Int32>(p => p.IDItem, new PropertyMetadata.Key());
		public Int32 IDItem
		{
			get { return ReadProperty<Int32>(IDItemProperty); }
			set { SetProperty<Int32>(IDItemProperty, value); }
		} // IDItem

		/// <summary>
		/// IDCatalog is excluded from fetch, insert and update, so its value comes only from the
		/// Criteria passed to Create or Fetch, or from the setter.
		/// </summary>
		private static readonly IPropertyInfo<Int32> IDCatalogProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<Int32>(p => p.IDCatalog, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public Int32 IDCatalog
		{
			get { return ReadProperty<Int32>(IDCatalogProperty); }
			set
			{
				SetProperty<Int32>(IDCatalogProperty, value);
				// Reading ItemBarCodeCollection goes through its getter, so this can start loading
				// the bar codes when a default unit exists. When the result is null, the catalog
				// copy is skipped.
				var barCodes = ItemBarCodeCollection;
				if (null != barCodes)
					barCodes.IDCatalog = IDCatalog;
			}
		} // IDCatalog

		/// <summary>
		/// EANPrintValue has no setter and is excluded from fetch, insert and update; only
		/// EANPrintValueInit fills it, together with EANPrintIDBarCodeType.
		/// </summary>
		private static readonly IPropertyInfo<string> EANPrintValueProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<string>(p => p.EANPrintValue, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public string EANPrintValue
		{
			get { return ReadProperty<string>(EANPrintValueProperty); }
		} // EANPrintValue

		private static readonly IPropertyInfo<Int32> EANPrintIDBarCodeTypeProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<Int32>(p => p.EANPrintIDBarCodeType, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public Int32 EANPrintIDBarCodeType
		{
			get { return ReadProperty<Int32>(EANPrintIDBarCodeTypeProperty); }
		} // EANPrintIDBarCodeType

		private static readonly IPropertyInfo<ItemUnitCollection> ItemUnitCollectionProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<ItemUnitCollection>(p => p.ItemUnitCollection);
		public ItemUnitCollection ItemUnitCollection
		{
			get { return ReadProperty<ItemUnitCollection>(ItemUnitCollectionProperty); }
			set { SetProperty<ItemUnitCollection>(ItemUnitCollectionProperty, value); }
		} // ItemUnitCollection

		private static readonly IPropertyInfo<ItemMeasure> ItemMeasureProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<ItemMeasure>(p => p.ItemMeasure);
		public ItemMeasure ItemMeasure
		{
			get
			{
				if (ShouldLoadPropertyAsync<ItemMeasure>(ItemMeasureProperty))
				{
					// Int32.MinValue means no default unit, and in that case nothing is loaded and
					// the getter returns whatever is already stored.
					if (!DefaultUnit.Equals(Int32.MinValue))
					{
						// When IDItem is greater than zero, the measure is fetched asynchronously
						// with the current read-only flag. Otherwise a new measure is built
						// synchronously for the item id and unit.
						if (IDItem > 0)
							LoadPropertyAsync<ItemMeasure>(ItemMeasureProperty, () => ItemMeasure.GetAsync(this.IDItem, this.DefaultUnit, IsReadOnly));
						else
							LoadProperty<ItemMeasure>(ItemMeasureProperty, ItemMeasure.New(this.IDItem, this.DefaultUnit));
					}
				}
				return ReadProperty<ItemMeasure>(ItemMeasureProperty);
			}
		} // ItemMeasure

		private static readonly IPropertyInfo<ItemBarCodeCollection> ItemBarCodeCollectionProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<ItemBarCodeCollection>(p => p.ItemBarCodeCollection);
		public ItemBarCodeCollection ItemBarCodeCollection
		{
			get
			{
				if (ShouldLoadPropertyAsync<ItemBarCodeCollection>(ItemBarCodeCollectionProperty))
				{
					if (!DefaultUnit.Equals(Int32.MinValue))
					{
						// This follows the same rule as ItemMeasure, with IDCatalog also passed so
						// the bar codes belong to the current catalog.
						if (IDItem > 0)
							LoadPropertyAsync<ItemBarCodeCollection>(ItemBarCodeCollectionProperty, () => VELVITO.Library.Item.ItemBarCodeCollection.GetAsync(this.IDItem, this.DefaultUnit, IDCatalog, IsReadOnly));
						else
							LoadProperty<ItemBarCodeCollection>(ItemBarCodeCollectionProperty, VELVITO.Library.Item.ItemBarCodeCollection.New(this.IDItem, this.DefaultUnit, IDCatalog));
					}
				}
				return ReadProperty<ItemBarCodeCollection>(ItemBarCodeCollectionProperty);
			}
		} // ItemBarCodeCollection

		private static readonly IPropertyInfo<Int32> DefaultUnitProperty = ManagedObjectBase<ItemUnitDefault>.RegisterProperty<Int32>(p => p.DefaultUnit, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.Fetch(false));
		public Int32 DefaultUnit
		{
			get { return ReadProperty<Int32>(DefaultUnitProperty); }
			set
			{
				// Returning on an equal value avoids marking the property changed and pushing the
				// same unit down again.
				if (DefaultUnit.Equals(value)) { return; }
				SetProperty<Int32>(DefaultUnitProperty, value);
				// The unit is mirrored into ItemUnitCollection unless it already holds it, which
				// keeps both equal. ItemUnitCollection must be non-null here or this throws.
				if (DefaultUnit.Equals(ItemUnitCollection.DefaultUnit)) { return; }
				ItemUnitCollection.DefaultUnit = value;
			}
		} // DefaultUnit
		#endregion

		#region Augmented Properties
		public Decimal IndivisibleAmountItem
		{
			// The getter uses the collection entry whose IDUnit equals DefaultUnit and returns 0
			// when the collection is null or has no such entry. SingleOrDefault throws if two
			// entries share that unit.
			get { return ItemUnitCollection?.SingleOrDefault(iu => iu.IDUnit == DefaultUnit)?.IndivisibleAmountItem ?? 0m; }
			set
			{
				// When no entry matches the default unit, the assignment is silently dropped.
				var itemUnit = ItemUnitCollection?.SingleOrDefault(iu => iu.IDUnit == DefaultUnit);
				if (null != itemUnit)
					itemUnit.IndivisibleAmountItem = value;
			}
		}

		public Boolean HasMeasures
		{
			// Both properties read ItemUnitCollection without a null check, so they require the
			// collection to be loaded.
			get { return ItemUnitCollection.HasMeasures && HasDefaultUnit; }
		}
		public Boolean HasDefaultUnit
		{
			get { return !ItemUnitCollection.DefaultUnit.Equals(Int32.MinValue); }
		}
		public void PresetDefaultUnit(Int32 idObjectType)
		{
			if (!HasDefaultUnit)
			{
				// This runs only while the collection has no default unit. It takes the ID of the
				// first UnitX dial entry with a matching object type. If the dial is missing or is
				// not a UnitDial, nothing changes.
				var dial = ToolSupport.GetDial("UnitX") as UnitDial;
				var dialEntry = dial?.FirstOrDefault(i => i.IDObjectType == idObjectType);
				if (null != dialEntry)
				{
					DefaultUnit = dialEntry.ID;
				}
			}
		}
		public void EANPrintValueInit()
		{
			var itemCode = string.Empty;
			var item = Parent as Item;
			if (null != item)
				itemCode = item.ItemCode;
			// The print value is chosen with type 13 codes first, newest IDItemBarCode first, then
			// all other codes in the same order. For example, given id 5 with type 13 and id 9
			// with type 2, id 5 wins. Without bar codes, the parent Item's code is used with type
			// 2, or an empty string when the parent is not an Item.
			if (ItemBarCodeCollection?.Count > 0)
			{
				var current =
					ItemBarCodeCollection
						.Where(b => b.IDBarCodeType == 13)
						.OrderByDescending(b => b.IDItemBarCode)
						.Union(ItemBarCodeCollection
							.Where(b => b.IDBarCodeType != 13)
							.OrderByDescending(b => b.IDItemBarCode))
						.FirstOrDefault();
				if (null != current)
				{
					LoadProperty<string>(EANPrintValueProperty, current.Value);
					LoadProperty<Int32>(EANPrintIDBarCodeTypeProperty, current.IDBarCodeType);
				}
				else
				{
					LoadProperty<string>(EANPrintValueProperty, itemCode);
					LoadProperty<Int32>(EANPrintIDBarCodeTypeProperty, 2);
				}
			}
			else
			{
				LoadProperty<string>(EANPrintValueProperty, itemCode);
				LoadProperty<Int32>(EANPrintIDBarCodeTypeProperty, 2);
			}
		}
		#endregion

		#region Business Methods

		/// <summary>
		/// The setter always writes to ItemUnitCollection. It touches the measure and bar codes
		/// only when their fields already hold values, because reading them through their getters
		/// could start a load.
		/// </summary>
		public override Boolean IsReadOnly
		{
			get { return base.IsReadOnly; }
			set
			{
				base.IsReadOnly = value;
				ItemUnitCollection.IsReadOnly = IsReadOnly;
				if (FieldManager.FieldHasValue(ItemMeasureProperty))
					ItemMeasure.IsReadOnly = IsReadOnly;
				if (FieldManager.FieldHasValue(ItemBarCodeCollectionProperty))
					ItemBarCodeCollection.IsReadOnly = IsReadOnly;
			}
		}

		public LogType LogType
		{
			get { return LogType.Update; }
		}
		#endregion

		#region Validation Rules
		protected override void AddBusinessRules()
		{
			// DefaultUnit is the only property with a validation rule, and Create and Fetch check
			// it after the unit is taken from the collection.
			base.ValidationRules.AddRule(CommonRules.ValueRequired<Int32>, new RuleArgs(DefaultUnitProperty));
		}
		#endregion

		#region Factory Methods

		/// <summary>
		/// This Criteria has no item id, so Create loads the unit list for item 0.
		/// </summary>
		public static ItemUnitDefault New(Int32 idObjectType, Boolean isReadonly, Int32 idCatalog)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var item = new ItemUnitDefault();
				item.Create(new Criteria(idObjectType, isReadonly, idCatalog));
				return item;
			}
			else
			{
				return DataPortal.Create<ItemUnitDefault>(new Criteria(idObjectType, isReadonly, idCatalog));
			}
		}

		public static System.Threading.Tasks.Task<ItemUnitDefault> NewAsync(Int32 idObjectType, Boolean isReadonly, Int32 idCatalog)
		{
			return DataPortal.CreateAsync<ItemUnitDefault>(new Criteria(idObjectType, isReadonly, idCatalog));
		}
		/// <summary>
		/// BeginFetch returns at once and delivers the object or error to the callback. This
		/// overload always fetches with isReadOnly false.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<ItemUnitDefault>> callback, Int32 idItem, Int32 idObjectType, Int32 idCatalog)
		{
			DataPortal.BeginFetch<ItemUnitDefault>(new Criteria(idItem, idObjectType, false, idCatalog), callback);
		}
		public static void Get(EventHandler<DataPortalResult<ItemUnitDefault>> callback, Int32 idItem, Int32 idObjectType, Boolean isReadOnly, Int32 idCatalog)
		{
			DataPortal.BeginFetch<ItemUnitDefault>(new Criteria(idItem, idObjectType, isReadOnly, idCatalog), callback);
		}
		public static ItemUnitDefault Get(Int32 idItem, Int32 idObjectType, Int32 idCatalog)
		{
			return Get(new Criteria(idItem, idObjectType, false, idCatalog));
		}
		public static ItemUnitDefault Get(Int32 idItem, Int32 idObjectType, Boolean isReadOnly, Int32 idCatalog)
		{
			return Get(new Criteria(idItem, idObjectType, isReadOnly, idCatalog));
		}

		/// <summary>
		/// This uses the same server/client split as New. On the server the object is fetched
		/// in-process; elsewhere DataPortal.Fetch is used, which ends in DataPortalFetch.
		/// </summary>
		private static ItemUnitDefault Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var item = new ItemUnitDefault();
				item.Fetch(criteria);
				return item;
			}
			else
			{
				return DataPortal.Fetch<ItemUnitDefault>(criteria);
			}
		}

		public static System.Threading.Tasks.Task<ItemUnitDefault> GetAsync(Int32 idItem, Int32 idObjectType, Boolean isReadOnly, Int32 idCatalog)
		{
			return DataPortal.FetchAsync<ItemUnitDefault>(new Criteria(idItem, idObjectType, isReadOnly, idCatalog));
		}
		#endregion

		#region Constructor

		private ItemUnitDefault(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		private ItemUnitDefault()
		{
		}
		#endregion

		#region Data Access

		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Properties and Methods

			#region Properties

			private static readonly IPropertyInfo<Int32> IDItemProperty = ManagedObjectBase<Criteria>.RegisterProperty<Int32>(p => p.IDItem);
			public Int32 IDItem
			{
				get { return ReadProperty<Int32>(IDItemProperty); }
				private set { LoadProperty<Int32>(IDItemProperty, value); }
			}

			private static readonly IPropertyInfo<Int32> IDObjectTypeProperty = ManagedObjectBase<Criteria>.RegisterProperty<Int32>(p => p.IDObjectType);
			public Int32 IDObjectType
			{
				get { return ReadProperty<Int32>(IDObjectTypeProperty); }
				private set { LoadProperty<Int32>(IDObjectTypeProperty, value); }
			}

			private static readonly IPropertyInfo<Boolean> IsReadOnlyProperty = ManagedObjectBase<Criteria>.RegisterProperty<Boolean>(p => p.IsReadOnly);
			public Boolean IsReadOnly
			{
				get { return ReadProperty<Boolean>(IsReadOnlyProperty); }
				private set { LoadProperty<Boolean>(IsReadOnlyProperty, value); }
			}

			private static readonly IPropertyInfo<Int32> IDCatalogProperty = ManagedObjectBase<Criteria>.RegisterProperty<Int32>(p => p.IDCatalog);
			public Int32 IDCatalog
			{
				get { return ReadProperty<Int32>(IDCatalogProperty); }
				private set { LoadProperty<Int32>(IDCatalogProperty, value); }
			}

			#endregion
			#endregion

			#region Constructors

			public Criteria(Int32 idItem, Int32 idObjectType, Boolean isReadOnly, Int32 idCatalog)
			{
				IDItem = idItem;
				IDObjectType = idObjectType;
				IsReadOnly = isReadOnly;
				IDCatalog = idCatalog;
			}
			/// <summary>
			/// IDItem is not assigned, so it keeps the property's default value.
			/// </summary>
			public Criteria(Int32 idObjectType, Boolean isReadOnly, Int32 idCatalog)
			{
				IDObjectType = idObjectType;
				IsReadOnly = isReadOnly;
				IDCatalog = idCatalog;
			}
			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
			#endregion
		}

		/// <summary>
		/// Create does not load the measure or bar codes. Because IDItem stays unset, their getters
		/// build new objects later. MarkOld flags the result as not new right after creation.
		/// </summary>
		private void Create(Criteria criteria)
		{
			LoadProperty<ItemUnitCollection>(ItemUnitCollectionProperty, VELVITO.Library.Item.ItemUnitCollection.Get(0, criteria.IDObjectType));
			LoadProperty<Int32>(IDCatalogProperty, criteria.IDCatalog);
			DefaultUnit = ItemUnitCollection.DefaultUnit;
			// IsReadOnly must be set after the collection is loaded, because its setter writes to
			// ItemUnitCollection.
			IsReadOnly = criteria.IsReadOnly;
			ValidationRules.CheckRules();
			MarkOld();
		}

		/// <summary>
		/// The order of steps matters: the collection must exist before DefaultUnit is read from
		/// it, and DefaultUnit must be set before the measure and bar codes that are keyed by it.
		/// Rules are checked before the read-only flag is applied.
		/// </summary>
		private void Fetch(Criteria criteria)
		{
			IDItem = criteria.IDItem;
			LoadProperty<Int32>(IDCatalogProperty, criteria.IDCatalog);
			LoadProperty<ItemUnitCollection>(ItemUnitCollectionProperty, VELVITO.Library.Item.ItemUnitCollection.Get(criteria.IDItem, criteria.IDObjectType));
			DefaultUnit = ItemUnitCollection.DefaultUnit;
			if (DefaultUnit != Int32.MinValue)
			{
				LoadProperty<ItemMeasure>(ItemMeasureProperty, VELVITO.Library.Item.ItemMeasure.Get(criteria.IDItem, DefaultUnit, criteria.IsReadOnly));
				LoadProperty<ItemBarCodeCollection>(ItemBarCodeCollectionProperty, VELVITO.Library.Item.ItemBarCodeCollection.Get(criteria.IDItem, DefaultUnit, IDCatalog, criteria.IsReadOnly));
			}
			ValidationRules.CheckRules();
			IsReadOnly = criteria.IsReadOnly;
			MarkOld();
		}
		/// <summary>
		/// Update does nothing when the object is not dirty. Otherwise it stamps IDItem onto each
		/// child and saves it, and reading ItemMeasure or ItemBarCodeCollection here can trigger
		/// their getters' loading. MarkOld then clears the dirty state.
		/// </summary>
		public void Update()
		{
			if (!IsDirty)
				return;
			if (null != ItemUnitCollection)
			{
				ItemUnitCollection.IDItem = IDItem;
				ItemUnitCollection.Update();
			}
			if (null != ItemMeasure)
			{
				ItemMeasure.IDItem = IDItem;
				ItemMeasure.Update();
			}
			if (null != ItemBarCodeCollection)
			{
				ItemBarCodeCollection.IDItem = IDItem;
				ItemBarCodeCollection.Update();
			}
			MarkOld();
		}
		protected override void DataPortalCreate(object criteria)
		{
			Create((Criteria)criteria);
		}
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}
		protected override void DataPortalUpdate()
		{
			var scopeFactory = ServiceProvider.GetService<ITransactionScopeFactory>();
			// ts.Complete is reached only when Update returns normally; an exception leaves the
			// scope uncompleted when it is disposed.
			using (var ts = scopeFactory.Create())
			{
				Update();
				ts.Complete();
			}
		}
		#endregion

		#endregion
	}
}
