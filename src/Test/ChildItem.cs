/*
 * Test child item whose Fetch assigns a negative id from a shared static counter and a name built
 * from that id, then calls MarkOld; only items with even ids allow writing Name.
 */
using System;

namespace VELVITO.Library.Test
{
	[Serializable]
	public sealed class ChildItem : AvalancheX.BusinessBase<ChildItem>
	{
		#region Business properties

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDProperty = RegisterProperty<int>(p => p.ID);

		public int ID => ReadProperty(IDProperty);

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);

		public string Name
		{
			get => ReadProperty(NameProperty);
			set => SetProperty(NameProperty, value);
		}

		#endregion Business properties


		/// <summary>
		/// Shared by all ChildItem instances and decremented before each fetch, so ids run -1, -2,
		/// -3 across the process.
		/// </summary>
		public static int _lastID = 0;

		public override bool CanWriteProperty(string propertyName)
		{
			// Example: id -2 gives -2 % 2 == 0 and Name is writable; id -1 gives -1 and Name stays
			// read-only.
			if (propertyName == "Name")
				return ID % 2 == 0;
			return base.CanWriteProperty(propertyName);
		}

		internal static ChildItem Get()
		{
			ChildItem childItem = new();
			childItem.Fetch();
			return childItem;
		}


		#region Constructors

		private ChildItem()
		{
		}

		private ChildItem(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
			base(info, context)
		{
		}

		#endregion Constructors

		private void Fetch()
		{
			LoadProperty(IDProperty, --_lastID);
			LoadProperty(NameProperty, $"Název {ID}");
			MarkOld();
		}
	}
}
