using System;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Item
{
	/// <summary>
	/// Implements the extended hierarchical selectable catalogue node item.
	/// </summary>
	[Serializable()]
	public abstract class HierarchySelectBase<T>
		: TreeBase<T> where T : HierarchySelectBase<T>
	{
		#region properties
		/// <summary>
		/// Gets the id of the item associated with.
		/// </summary>
		public int IDObjectType
		{
			get { return ReadProperty(IDObjectTypeProperty); }
		}
		/// <summary>
		/// Gets the id of catalog.
		/// </summary>
		public int IDCatalog
		{
			get { return ReadProperty(IDCatalogProperty); }
		}
		/// <summary>
		/// Gets the id of role.
		/// </summary>
		public int IDHierarchyRole
		{
			get { return ReadProperty(IDHierarchyRoleProperty); }
		}
		/// <summary>
		/// Gets the id of hierarchy type.
		/// </summary>
		public int IDHierarchyType
		{
			get { return ReadProperty(IDHierarchyTypeProperty); }
		}
		/// <summary>
		/// Gets item code.
		/// </summary>
		public string HierarchySelectBaseCode
		{
			get { return ReadProperty(HierarchySelectBaseCodeProperty); }
		}
		/// <summary>
		/// Gets the id of icon associated with.
		/// </summary>
		public string IDIcon
		{
			get { return ReadProperty(IDIconProperty); }
		}
		/// <summary>
		/// Gets cumulative item code.
		/// </summary>
		public string FullCode
		{
			get { return ReadProperty(FullCodeProperty); }
		}
		/// <summary>
		/// Gets cumulative item name.
		/// </summary>
		public string FullName
		{
			get { return ReadProperty(FullNameProperty); }
		}
		#region property definitions
		private static readonly IPropertyInfo<int>
			IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
		private static readonly IPropertyInfo<int>
			IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);
		private static readonly IPropertyInfo<int>
			IDHierarchyRoleProperty = RegisterProperty<int>(p => p.IDHierarchyRole);
		private static readonly IPropertyInfo<int>
			IDHierarchyTypeProperty = RegisterProperty<int>(p => p.IDHierarchyType);
		private static readonly IPropertyInfo<string>
			HierarchySelectBaseCodeProperty = RegisterProperty<string>(p => p.HierarchySelectBaseCode, Resources.Item_ItemCode,
			new PropertyMetadata.Mapping("Code"));
		private static readonly IPropertyInfo<string>
			IDIconProperty = RegisterProperty<string>(p => p.IDIcon,
			new PropertyMetadata.Mapping("Icon"));
		private static readonly IPropertyInfo<string>
			FullCodeProperty = RegisterProperty<string>(p => p.FullCode);
		private static readonly IPropertyInfo<string>
			FullNameProperty = RegisterProperty<string>(p => p.FullName);
		#endregion
		#endregion

		#region OnPropertyChanged
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// Any selection change may alter which sibling nodes can be selected, so the owning
			// collection is told to recheck them all. Assumes Parent is such a collection.
			if (propertyName == nameof(IsSelected))
			{
				(Parent as IHierarchySelectBaseCollection).OnIsSelectablePropertyChanged();
			}
		}
		internal void OnIsSelectablePropertyChanged()
		{
			// Notifies only; the IsSelectable value itself is computed elsewhere.
			OnPropertyChanged(nameof(IsSelectable));
		}
		#endregion

		#region ctors
		protected HierarchySelectBase(DataMap map)
			: base(map)
		{
			// Nodes built from a data map come from storage, so they are marked old to avoid being
			// treated as new on save.
			MarkOld();
		}
		protected HierarchySelectBase() { }

		protected HierarchySelectBase(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		#endregion
	}
}
