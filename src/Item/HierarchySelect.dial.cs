using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;

namespace VELVITO.Library.Item
{
	/// <summary>
	/// Represents a catalog item that may have child items.
	/// Refer to this class for instance properties and methods.
	/// </summary>
	[Serializable()]
	public sealed class HierarchySelect
		: HierarchySelectBase<HierarchySelect>
	{
		/// <summary>
		/// Gets code of item.
		/// </summary>
		public string HierarchySelectCode
		{
			get { return HierarchySelectBaseCode; }
		}
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// special case when colection has AutoSelectParent property set to true
			HierarchySelectCollection parentCollection = Parent as HierarchySelectCollection;
			// Cascading runs only when the collection has AutoSelectParent on and is in Cascade
			// mode, and only for IsSelected changes.
			if (parentCollection != null && parentCollection.AutoSelectParent
				&& parentCollection.SelectionMode == DialSelectionMode.Cascade && propertyName == nameof(IsSelected))
			{
				if (IsSelected)
				{
					// select parent
					if (IDParent != int.MinValue)
					{
						HierarchySelect parentItem = parentCollection.FirstOrDefault(i => i.ID == IDParent);
						// Setting the parent's IsSelected triggers this same handler on the
						// parent, so selection climbs to the top. Assumes the parent node is
						// loaded.
						parentItem.IsSelected = true;
					}
				}
				else
				{
					// deselect child
					var children = parentCollection.Where(c => c.IDParent == this.ID).ToList();
					if (children != null && children.Count > 0)
					{
						foreach (HierarchySelect child in children)
						{
							// Each deselected child repeats this step, so deselecting a node
							// clears its whole subtree.
							child.IsSelected = false;
						}
					}
				}
			}
		}

		internal static HierarchySelect Get(DataMap map)
		{
			return new HierarchySelect(map);
		}

		private HierarchySelect(DataMap map) : base(map) { }

		private HierarchySelect(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

	}
}
