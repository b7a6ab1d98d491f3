/*
 * Defines one choice in ItemHierarchyDial: the base entry's ID, code and name plus a hierarchy
 * type id, filled from a row map by Get or set to blanks by Empty.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Tools;

namespace VELVITO.Library.Item
{
	[Serializable]
	public class ItemHierarchyDialEntry
		: DialEntryBase<ItemHierarchyDialEntry>
	{
		private static IPropertyInfo<int> IDHierarchyTypeProperty
			= RegisterProperty<int>(p => p.IDHierarchyType);

		public int IDHierarchyType
		{
			get { return ReadProperty(IDHierarchyTypeProperty); }
		}

		/// <summary>
		/// An alias for the base Code value.
		/// </summary>
		public string HierarchyCode
		{
			get { return Code; }
		}

		public static ItemHierarchyDialEntry New()
		{
			return new ItemHierarchyDialEntry();
		}

		internal static ItemHierarchyDialEntry Empty()
		{
			// An ID of int.MinValue with empty code and name is the blank choice ItemHierarchyDial
			// appends after each CriteriaGet fetch.
			return new ItemHierarchyDialEntry { ID = int.MinValue, Code = string.Empty, Name = string.Empty };
		}

		internal static ItemHierarchyDialEntry Get(DataMap map)
		{
			return new ItemHierarchyDialEntry(map);
		}
        
		private ItemHierarchyDialEntry()
		{
		}

		private ItemHierarchyDialEntry(DataMap map) : base(map) { }

		private ItemHierarchyDialEntry(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
