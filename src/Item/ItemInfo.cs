/*
 * Read-only item summary that can be built in two ways. Get wraps a fetched DataMap: Fetch copies
 * registered properties from the map through FetchValues, loads contact info for the creator and,
 * when set, the modifier, then marks the object old. New takes four values through a Criteria
 * object and Create, loading only ID, code, name and selection and leaving every other property at
 * its default. Apart from IsSelected, no property has a setter, so values enter only through
 * LoadProperty inside this class. CatalogName is not stored; it is looked up from a dial on every
 * read.
 */
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;
using VELVITO.Library.Item;
using System.Runtime.Serialization;
using AvalancheX.Data;
using System.Linq;
using AvalancheX.Serialization;
using AvalancheX;
using AvalancheX.Components;
using VELVITO.Library.Core;

namespace VELVITO.Library.Item
{
	[Serializable]
	public sealed class ItemInfo : AvalancheX.BusinessBase<ItemInfo>
	{
		#region Id Item
		
		public int IDItem
		{
			get { return ReadProperty(IDItemProperty); }
		}

		/// <summary>
		/// Key metadata marks IDItem as the identifying property of the object.
		/// </summary>
		private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new PropertyMetadata.Key());		
		#endregion
		#region ID Object Type
		
		public int IDObjectType
		{
			get { return ReadProperty(IDObjectTypeProperty); }
		}

		private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, BRATEREX.Library.Properties.Resources.Item_IDType);		
		#endregion
        #region Icon
        
		public string IDIcon
		{
			get { return ReadProperty(IDIconProperty); }
		}

		private static readonly IPropertyInfo<string> IDIconProperty = RegisterProperty<string>(p => p.IDIcon, BRATEREX.Library.Properties.Resources.Item_IDType);
		#endregion
        #region Item Code
        
		public string ItemCode
		{
			get { return ReadProperty(ItemCodeProperty); }
		}

		/// <summary>
		/// The Mapping metadata ties this property to a source field named "Code" rather than
		/// "ItemCode".
		/// </summary>
		private static readonly IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(p => p.ItemCode, BRATEREX.Library.Properties.Resources.Item_ItemCode, new PropertyMetadata.Mapping("Code"));
		#endregion
        #region Item Name
        
		public string Name
		{
			get { return ReadProperty(NameProperty); }
		}

		private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, BRATEREX.Library.Properties.Resources.Item_Name);
		#endregion
        #region ID Unit
        
		public int IDUnit
		{
			get { return ReadProperty(IDUnitProperty); }
		}

		private static readonly IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, BRATEREX.Library.Properties.Resources.Item_IDUnit);		
		#endregion
        #region ID Catalog
        
		public int IDCatalog
		{
			get { return ReadProperty(IDCatalogProperty); }
		}

		private static readonly IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog, BRATEREX.Library.Properties.Resources.Item_IDCatalog);
		#endregion
		#region ID Hierarchy Role
		
		public int IDHierarchyRole
		{
			get { return ReadProperty(IDHierarchyRoleProperty); }
		}

		/// <summary>
		/// Registered without a display label, unlike the neighbouring properties.
		/// </summary>
		private static readonly IPropertyInfo<int> IDHierarchyRoleProperty = RegisterProperty<int>(p => p.IDHierarchyRole);
		#endregion
        #region ID  UserCreate
        
		public int IDUserCreate
		{
			get { return ReadProperty(IDUserCreateProperty); }
		}

		private static readonly IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, BRATEREX.Library.Properties.Resources.Catalog_IDUserCreate);


        #endregion
        #region User Create
        
		public ContactInfo UserCreateInfo
		{
			get { return ReadProperty(UserCreateInfoProperty); }
		}

		/// <summary>
		/// Filled in Fetch from IDUserCreate; objects made by New leave it unset.
		/// </summary>
		private static readonly IPropertyInfo<ContactInfo> UserCreateInfoProperty = RegisterProperty<ContactInfo>(p => p.UserCreateInfo, BRATEREX.Library.Properties.Resources.Catalog_IDUserCreate);
		#endregion
        #region Create Time
        
		public DateTime CreateTime
		{
			get { return ReadProperty(CreateTimeProperty); }
		}

		private static readonly IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, BRATEREX.Library.Properties.Resources.Catalog_CreateTime);
		#endregion
        #region ID  UserModify
        
		public int IDUserModify
		{
			get { return ReadProperty(IDUserModifyProperty); }
		}

		private static readonly IPropertyInfo<int> IDUserModifyProperty = RegisterProperty<int>(p => p.IDUserModify, BRATEREX.Library.Properties.Resources.Catalog_IDUserModify);


        #endregion
        #region UserModifyInfo
        
		public ContactInfo UserModifyInfo
		{
			get { return ReadProperty(UserModifyInfoProperty); }
		}

		/// <summary>
		/// Loaded in Fetch only when IDUserModify is not int.MinValue; otherwise it keeps its
		/// default value.
		/// </summary>
		private static readonly IPropertyInfo<ContactInfo> UserModifyInfoProperty = RegisterProperty<ContactInfo>(p => p.UserModifyInfo, BRATEREX.Library.Properties.Resources.Catalog_IDUserModify);
		#endregion
        #region Modify Time
        
		public DateTime ModifyTime
		{
			get { return ReadProperty(ModifyTimeProperty); }
		}

		private static readonly IPropertyInfo<DateTime> ModifyTimeProperty = RegisterProperty<DateTime>(p => p.ModifyTime, BRATEREX.Library.Properties.Resources.Catalog_ModifyTime);
		#endregion
        #region ItemHierarchyBrand
        
		public string ItemHierarchyBrand
		{
			get { return ReadProperty(ItemHierarchyBrandProperty); }
		}

		private static readonly IPropertyInfo<string> ItemHierarchyBrandProperty = RegisterProperty<string>(p => p.ItemHierarchyBrand, BRATEREX.Library.Properties.Resources.ItemInfo_ItemHierarchyBrand);
		#endregion
        #region ItemHierarchyProducer
        
		public string ItemHierarchyProducer
		{
			get { return ReadProperty(ItemHierarchyProducerProperty); }
		}

		private static readonly IPropertyInfo<string> ItemHierarchyProducerProperty = RegisterProperty<string>(p => p.ItemHierarchyProducer, BRATEREX.Library.Properties.Resources.ItemInfo_ItemHierarchyProducer);
		#endregion
        #region ItemHierarchyCategory
        
		public string ItemHierarchyCategory
		{
			get { return ReadProperty(ItemHierarchyCategoryProperty); }
		}

		private static readonly IPropertyInfo<string> ItemHierarchyCategoryProperty = RegisterProperty<string>(p => p.ItemHierarchyCategory, BRATEREX.Library.Properties.Resources.ItemInfo_ItemHierarchyCategory);
		#endregion
		#region Type Name

		public string ObjectTypeName
		{
			get { return ReadProperty(ObjectTypeNameProperty); }
		}
		private static readonly IPropertyInfo<string> ObjectTypeNameProperty = RegisterProperty<string>(p => p.ObjectTypeName, BRATEREX.Library.Properties.Resources.Item_IDType);
		#endregion
		#region IsSelected

		public bool IsSelected
		{
			get { return ReadProperty(IsSelectedProperty); }
			// Public setter goes through SetProperty, the base class's normal change path for
			// editable values.
			set { SetProperty(IsSelectedProperty, value); }
		}

		private static readonly IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => p.IsSelected, BRATEREX.Library.Properties.Resources.ItemInfo_IsSelected);

		/// <summary>
		/// Sets the flag with LoadProperty instead of SetProperty, then raises the change event
		/// itself so bound views still see the new value.
		/// </summary>
		internal void SelectItem()
		{
			LoadProperty(IsSelectedProperty, true);
			OnPropertyChanged("IsSelected");
		}
		#endregion
		#region Catalog Name

		public string CatalogName
		{
			// Resolved on every read: the "CatalogDialX" dial is searched for the entry whose "ID"
			// equals IDCatalog and its display text returned.
			get { return ToolSupport.GetDial("CatalogDialX").GetEntry("ID", IDCatalog).DisplayText; }
		}

		#endregion

		/// <summary>
		/// Exposes the protected MarkOld to other code in the assembly, so objects built by New can
		/// be flagged as existing ones.
		/// </summary>
		internal void MarkAsOld()
		{
			MarkOld();
		}
		
		/// <summary>
		/// Builds an in-memory row without a data fetch; only the four given values are loaded.
		/// </summary>
		internal static ItemInfo New(int idItem, string itemCode, string name, bool isSelected)
		{
			var obj = new ItemInfo();

			obj.Create(new Criteria(idItem, itemCode, name, isSelected));

			return obj;
		}

		/// <summary>
		/// Wraps one fetched row; the work happens in the private constructor through Fetch.
		/// </summary>
		internal static ItemInfo Get(DataMap map)
		{
			return new ItemInfo(map);
		}
		
		#region Create from Serialization Info 
        
		/// <summary>
		/// Used by the serializer to restore an object; the public factories are New and Get.
		/// </summary>
		private  ItemInfo(SerializationInfo info, StreamingContext context) : base(info, context) { } 
        
		#endregion
		#region Construktor

		private ItemInfo(DataMap map)
		{
			Fetch(map);
		}

		/// <summary>
		/// Tworzy instancję klasy
		/// </summary>
		private ItemInfo()
		{
			/* Require use of factory methods */
		}
		#endregion
		#region Metody

		/// <summary>
		/// Loads the four criteria values directly; no contact info is fetched and the object is
		/// not marked old here.
		/// </summary>
		private void Create(Criteria criteria)
		{
			LoadProperty(IDItemProperty, criteria.IDItem);
			LoadProperty(ItemCodeProperty, criteria.ItemCode);
			LoadProperty(NameProperty, criteria.Name);
			LoadProperty(IsSelectedProperty, criteria.IsSelected);
		}

		private void Fetch(DataMap map)
		{
			// Copies the map's values into the registered properties, so IDUserCreate and
			// IDUserModify must be loaded before the contact lookups below use them.
			FetchValues(map);

			// The creator's contact is fetched without a check, while the modifier's below is
			// skipped when its ID is int.MinValue.
			LoadProperty(UserCreateInfoProperty, ContactInfo.Get(IDUserCreate));
			if (IDUserModify != int.MinValue)
			{
				LoadProperty(UserModifyInfoProperty, ContactInfo.Get(IDUserModify));
			}

			// Marks the fetched object as old, that is, as one that already exists rather than a
			// new one.
			this.MarkOld();
		}
		#endregion

		#region Criteria

		/// <summary>
		/// Carries New's four arguments into Create; its ItemCode uses the same "Code" mapping as
		/// the outer property.
		/// </summary>
		[Serializable]
		private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			#region Id Item

			public int IDItem
			{
				get { return ReadProperty(IDItemProperty); }
				private set { LoadProperty(IDItemProperty, value); }
			}

			private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
			#endregion
			#region Item Code

			public string ItemCode
			{
				get { return ReadProperty(ItemCodeProperty); }
				private set { LoadProperty(ItemCodeProperty, value); }
			}

			private static readonly IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(p => p.ItemCode, new PropertyMetadata.Mapping("Code"));
			#endregion
			#region Item Name

			public string Name
			{
				get { return ReadProperty(NameProperty); }
				private set { LoadProperty(NameProperty, value); }
			}

			private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
			#endregion
			#region IsSelected

			public bool IsSelected
			{
				get { return ReadProperty(IsSelectedProperty); }
				private set { LoadProperty(IsSelectedProperty, value); }
			}

			private static readonly IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => p.IsSelected);
			#endregion
			#region Create From Serializationinfo
			/// <summary>
			/// Values pass through the private setters, which store them with LoadProperty.
			/// </summary>
			public Criteria(int idItem, string itemCode, string name, bool isSelected)
			{
				this.IDItem = idItem;
				this.ItemCode = itemCode;
				this.Name = name;
				this.IsSelected = isSelected;
			}

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
			{ }
			#endregion
		}
		#endregion
	}
}
