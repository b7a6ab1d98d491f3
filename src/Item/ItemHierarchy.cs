/*
 * Holds one item-to-hierarchy row: the chosen hierarchy (IDHierarchy, code, name), the hierarchy
 * type and role it belongs to, and parent display fields. ItemHierarchyCollection builds these
 * from rows through Get, which loads the values and marks the object old. The collection later
 * calls Update on each child. Update saves only dirty rows through pItemHierarchy_IUD, then runs
 * ItemDescendantRelatedFill for the item.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
	[Serializable]
	public sealed class ItemHierarchy : BusinessBase<ItemHierarchy>, ILogChange
	{
		#region Properties

		private static IPropertyInfo<int> IDHierarchyTypeProperty
			= RegisterProperty<int>(p => p.IDHierarchyType);

		public int IDHierarchyType
		{
			get { return ReadProperty(IDHierarchyTypeProperty); }
		}

		private static IPropertyInfo<int> IDItemProperty
			= RegisterProperty<int>(p => p.IDItem);

		public int IDItem
		{
			get { return ReadProperty(IDItemProperty); }
			// Internal so that ItemHierarchyCollection.IDItem can write a new item id into every
			// child it already holds.
			internal set { SetProperty(IDItemProperty, value); }
		}

		/// <summary>
		/// This and the other fields registered with Insert(false) and Update(false) metadata
		/// differ from the plainly registered IDHierarchy, HierarchyCode and HierarchyName, and
		/// none of them is set through SetProperty.
		/// </summary>
		private static IPropertyInfo<string> HierarchyRoleCodeProperty
			= RegisterProperty<string>(p => p.HierarchyRoleCode,
				new PropertyMetadata.Insert(false),
				new PropertyMetadata.Update(false));

		public string HierarchyRoleCode
		{
			get { return ReadProperty(HierarchyRoleCodeProperty); }
		}

		private static IPropertyInfo<string> HierarchyTypeCodeProperty
			= RegisterProperty<string>(p => p.HierarchyTypeCode,
				new PropertyMetadata.Insert(false),
				new PropertyMetadata.Update(false));

		public string HierarchyTypeCode
		{
			get { return ReadProperty(HierarchyTypeCodeProperty); }
		}

		private static IPropertyInfo<string> HierarchyTypeNameProperty
			= RegisterProperty<string>(p => p.HierarchyTypeName,
				new PropertyMetadata.Insert(false),
				new PropertyMetadata.Update(false));

		public string HierarchyTypeName
		{
			get { return ReadProperty(HierarchyTypeNameProperty); }
		}

		private static IPropertyInfo<string> HierarchyTypeIDIconProperty
			= RegisterProperty<string>(p => p.HierarchyTypeIDIcon,
				new PropertyMetadata.Insert(false),
				new PropertyMetadata.Update(false));

		public string HierarchyTypeIDIcon
		{
			get { return ReadProperty(HierarchyTypeIDIconProperty); }
		}

		/// <summary>
		/// IDHierarchy is the only property with LogHistory metadata, built from the ITEMHIERARCHY
		/// tag, IDItemProperty and a pair of HierarchyRoleCodeProperty with an empty string. Both
		/// referenced fields must be declared above this one, because static initializers run in
		/// textual order and would otherwise still be null here.
		/// </summary>
		private static IPropertyInfo<int> IDHierarchyProperty
			= RegisterProperty<int>(p => p.IDHierarchy,
									new LogHistory(
										"ITEMHIERARCHY", IDItemProperty,
										(HierarchyRoleCodeProperty, string.Empty)
									)
			);

		public int IDHierarchy
		{
			get { return ReadProperty(IDHierarchyProperty); }
			set { SetProperty(IDHierarchyProperty, value); }
		}

		private static IPropertyInfo<string> HierarchyCodeProperty
			= RegisterProperty<string>(p => p.HierarchyCode);

		public string HierarchyCode
		{
			get { return ReadProperty(HierarchyCodeProperty); }
			set { SetProperty(HierarchyCodeProperty, value); }
		}

		private static IPropertyInfo<string> HierarchyNameProperty
			= RegisterProperty<string>(p => p.HierarchyName);

		public string HierarchyName
		{
			get { return ReadProperty(HierarchyNameProperty); }
			set { SetProperty(HierarchyNameProperty, value); }
		}

		private static IPropertyInfo<string> ParentItemCodeProperty
			= RegisterProperty<string>(p => p.ParentItemCode,
				new PropertyMetadata.Insert(false),
				new PropertyMetadata.Update(false));

		public string ParentItemCode
		{
			get { return ReadProperty(ParentItemCodeProperty); }
			// Unlike the IDHierarchy setter, this stores the value with LoadProperty and raises
			// the change notification itself; ItemHierarchyCollection.PresetHierarchy sets it
			// together with ParentItemName.
			set
			{
				LoadProperty(ParentItemCodeProperty, value);
				base.OnPropertyChanged(nameof(ParentItemCode));
			}
		}

		private static IPropertyInfo<string> ParentItemNameProperty
			= RegisterProperty<string>(p => p.ParentItemName,
				new PropertyMetadata.Insert(false),
				new PropertyMetadata.Update(false));

		public string ParentItemName
		{
			get { return ReadProperty(ParentItemNameProperty); }
			set
			{
				LoadProperty(ParentItemNameProperty, value);

				base.OnPropertyChanged(nameof(ParentItemName));
			}
		}

		private static IPropertyInfo<int> IDLanguageProperty
			= RegisterProperty<int>(p => p.IDLanguage);

		public int IDLanguage
		{
			get { return ReadProperty(IDLanguageProperty); }
		}

		public LogType LogType { get { return LogType.ItemHierarchy; } }

		#endregion

		#region Factory Methods

		public static ItemHierarchy New()
		{
			return new ItemHierarchy();
		}

		/// <summary>
		/// Row factory handed to the collection's pItemHierarchy_S fetch, called once per returned
		/// row.
		/// </summary>
		internal static ItemHierarchy Get(DataMap map)
		{
			return new ItemHierarchy(map);
		}

		#endregion

		#region Constructors

		private ItemHierarchy(DataMap map)
		{
			Fetch(map);
		}

		private ItemHierarchy()
		{

		}

		private ItemHierarchy(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}

		#endregion

		#region Privates

		private void Fetch(DataMap map)
		{
			FetchValues(map);

			// Marking old right after loading leaves a fetched row in the same state Update leaves
			// a saved one in.
			MarkOld();
		}

		/// <summary>
		/// A clean object returns at once, so the save and the descendant fill run only for changed
		/// rows. MarkOld comes last, so if the procedure call or ItemDescendantRelatedFill throws,
		/// it is skipped and the object stays dirty.
		/// </summary>
		internal void Update()
		{
			if (!IsDirty)
				return;

			Update("pItemHierarchy_IUD", -1, true);
			ItemDescendantRelatedFill.Execute(IDItem);

			MarkOld();
		}

		#endregion
	}
}
