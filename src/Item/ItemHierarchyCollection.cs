/*
 * Loads, holds and saves the hierarchy rows of one item. Every Get and GetAsync overload builds a
 * Criteria. The synchronous path fetches in place on the client and through DataPortal otherwise,
 * and DataPortalFetch leads back to the same private Fetch. That Fetch calls pItemHierarchy_S and
 * turns each row into an ItemHierarchy. Saving runs Update inside a transaction scope, and the
 * item id in _idItem is pushed into children when IDItem changes and kept across serialization.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using static VELVITO.Library.Purchase.SupplierItemBySupplierSelect;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System.Runtime.Serialization;

namespace VELVITO.Library.Item
{
	[Serializable]
	public sealed class ItemHierarchyCollection : BusinessListBase<ItemHierarchyCollection, ItemHierarchy>, ILogChange
	{
		/// <summary>
		/// int.MinValue marks a collection whose item id was never set; Empty returns one in this
		/// state.
		/// </summary>
		private int _idItem = int.MinValue;

		public int IDItem
		{
			get { return _idItem; }
			// Setting the same id is a no-op. A new id is written into each child already in the
			// list; for example, three children and IDItem = 42 leaves each child with IDItem 42.
			set
			{
				if (_idItem.Equals(value))
					return;

				_idItem = value;

				foreach (var item in this)
					item.IDItem = _idItem;
			}
		}

		#region Factory Methods

		private ItemHierarchyCollection() { }

		private ItemHierarchyCollection(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		#endregion

		#region ILogChange Members
		
		public LogType LogType { get { return LogType.ItemHierarchy; } }

		#endregion

		/// <summary>
		/// Only the first child whose IDHierarchyType matches the result is changed; with no match
		/// the call does nothing. IDHierarchy goes through its normal setter, while the parent code
		/// and name are copied from the result's HierarchyCode and HierarchyName.
		/// </summary>
		public void PresetHierarchy(SupplierItemBySupplierSelectResult result)
		{
			var hierarchy = this.FirstOrDefault(i => i.IDHierarchyType == result.IDHierarchyType);

			if (hierarchy == null)
				return;

			hierarchy.IDHierarchy = result.IDHierarchy;
			hierarchy.ParentItemCode = result.HierarchyCode;
			hierarchy.ParentItemName = result.HierarchyName;
		}

		public static ItemHierarchyCollection Empty()
		{
			return new ItemHierarchyCollection();
		}

		public static ItemHierarchyCollection Get(int idCatalog, int idItem, int idLanguage)
		{
			return Get(new Criteria(idCatalog, idItem, false, idLanguage));
		}

		public static ItemHierarchyCollection Get(int idCatalog, int idItem, bool isReadOnly, int idLanguage)
		{
			return Get(new Criteria(idCatalog, idItem, isReadOnly, idLanguage));
		}

		/// <summary>
		/// On the client the collection is fetched in this process; elsewhere DataPortal.Fetch is
		/// used, which reaches the same private Fetch through DataPortalFetch.
		/// </summary>
		private static ItemHierarchyCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var item = new ItemHierarchyCollection();
				
				item.Fetch(criteria);
				
				return item;
			}

			return DataPortal.Fetch<ItemHierarchyCollection>(criteria);
		}

		public static void Get(EventHandler<DataPortalResult<ItemHierarchyCollection>> completed, int idCatalog, int idItem, int idLanguage)
		{
			DataPortal.BeginFetch(new Criteria(idCatalog, idItem, false, idLanguage), completed);
		}

		public static void Get(EventHandler<DataPortalResult<ItemHierarchyCollection>> completed, int idCatalog, int idItem, bool isReadOnly, int idLanguage)
		{
			DataPortal.BeginFetch(new Criteria(idCatalog, idItem, isReadOnly, idLanguage), completed);
		}

		public static Task<ItemHierarchyCollection> GetAsync(int idCatalog, int idItem, int idLanguage)
		{
			return GetAsync(idCatalog, idItem, false, idLanguage);
		}

		public static Task<ItemHierarchyCollection> GetAsync(int idCatalog, int idItem, bool isReadOnly, int idLanguage)
		{
			return DataPortal.FetchAsync<ItemHierarchyCollection>(new Criteria(idCatalog, idItem, isReadOnly, idLanguage));
		}

		#region Privates

		[Serializable]
		private sealed class Criteria
			: CriteriaBase<Criteria>
		{
			#region Properties

			private static IPropertyInfo<int> IDCatalogProperty
				= RegisterProperty<int>(p => p.IDCatalog);

			public int IDCatalog
			{
				get { return ReadProperty(IDCatalogProperty); }
				private set { LoadProperty(IDCatalogProperty, value); }
			}

			private static IPropertyInfo<int> IDItemProperty
				= RegisterProperty<int>(p => p.IDItem);

			public int IDItem
			{
				get { return ReadProperty(IDItemProperty); }
				private set { LoadProperty(IDItemProperty, value); }
			}

			private static IPropertyInfo<bool> IsReadOnlyProperty
				= RegisterProperty<bool>(p => p.IsReadOnly);

			public bool IsReadOnly
			{
				get { return ReadProperty(IsReadOnlyProperty); }
				private set { LoadProperty(IsReadOnlyProperty, value); }
			}

			private static IPropertyInfo<int> IDLanguageProperty
				= RegisterProperty<int>(p => p.IDLanguage);

			public int IDLanguage
			{
				get { return ReadProperty(IDLanguageProperty); }
				private set { LoadProperty(IDLanguageProperty, value); }
			}

			#endregion

			public Criteria(int idCatalog, int idItem, bool isReadOnly, int idLanguage)
			{
				IDCatalog = idCatalog;

				IDItem = idItem;

				IsReadOnly = isReadOnly;

				IDLanguage = idLanguage;
			}

			/// <summary>
			/// This overload leaves IDItem unset and takes idLanguage before isReadOnly, the
			/// reverse of the four-argument constructor.
			/// </summary>
			public Criteria(int idCatalog, int idLanguage, bool isReadOnly)
			{
				IDCatalog = idCatalog;

				IsReadOnly = isReadOnly;

				IDLanguage = idLanguage;
			}

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) {}
		}

		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);

			info.AddValue("_idItem", _idItem);
		}

		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			// State saved without _idItem keeps the field at its initial int.MinValue.
			if (info.GetNameSet().Contains("_idItem"))
			{
				_idItem = info.GetValue<int>("_idItem");
			}

		}

		private void Create(Criteria criteria)
		{
			IsReadOnly = criteria.IsReadOnly;
		}

		private void Fetch(Criteria criteria)
		{
			var map = new DataMap
			{
				{"IDCatalog", criteria.IDCatalog},
				{"IDItem", criteria.IDItem},
				{"IDLanguage", criteria.IDLanguage}
			};

			// Written to the field rather than through IDItem, so no child is touched; the
			// children are created from the fetched rows.
			_idItem = criteria.IDItem;

			Fetch("pItemHierarchy_S", map, ItemHierarchy.Get, -1);

			// Read-only state is applied only after the rows are loaded.
			IsReadOnly = criteria.IsReadOnly;
		}

		public void Update()
		{
			// Children that are not dirty return at once from their own Update.
			using (CollectionChangedBatch(false))
				foreach (var item in this)
					item.Update();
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
			// Complete is reached only after every child Update returns, so an exception from any
			// child leaves the scope disposed without being completed.
			using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();

				ctx.Complete();
			}
		}
		#endregion
	}
}
