using System;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;

using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using AvalancheX.Data;

namespace VELVITO.Library.Item {
	/// <summary>
	/// This is the generated <see cref="ItemLinkUnit"/> business object.
	/// </summary>
	[Serializable]
	public sealed class ItemLinkUnit : BusinessBase<ItemLinkUnit> {

		#region Properties

		/// <summary>
		/// IDUnit is the key and is read-only; it is set only by the fetch from a data map.
		/// </summary>
		private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, new PropertyMetadata.Key());
		/// <summary>
		/// Gets a value indicating the ID Unit.
		/// </summary>
		/// <value>The ID Unit value.</value>
		public int IDUnit
		{
			get { return this.ReadProperty<int>(ItemLinkUnit.IDUnitProperty); }
		}

		private static IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
		/// <summary>
		/// Gets or sets a value indicating the Name.
		/// </summary>
		/// <value>The Name value.</value>
		public string Name
		{
			get { return this.ReadProperty<string>(ItemLinkUnit.NameProperty); }

			set { this.SetProperty(ItemLinkUnit.NameProperty, value, null); }
		}

		private static IPropertyInfo<decimal> IndivisibleAmountProperty = RegisterProperty<decimal>(p => p.IndivisibleAmount);
		/// <summary>
		/// Gets a value indicating the IndivisibleAmount.
		/// </summary>
		/// <value>The IndivisibleAmount value.</value>
		public decimal IndivisibleAmount
		{
			// Read-only; its value comes only from the data map.
			get { return this.ReadProperty<decimal>(ItemLinkUnit.IndivisibleAmountProperty); }
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Builds a unit from a data map only, so each instance starts as an existing, unchanged
		/// record.
		/// </summary>
		internal static ItemLinkUnit Get(DataMap map)
		{
			return new ItemLinkUnit(map);
		}


		#endregion

		#region Constructor

		private ItemLinkUnit(SerializationInfo info, StreamingContext context)
			: base(info, context) { /* nothing to do */ }

		private ItemLinkUnit(DataMap map)
		{
			Fetch(map);
		

		}

		private ItemLinkUnit() { /* nothing to do */ }

		#endregion

		#region Data Access

		// called to load data from the database
		private void Fetch(DataMap map)
		{
			// load field values using property's FieldAttributes
			// note that child objects should not be loaded here -
			// they should be loaded by the child property Get
			// methods
			this.FetchValues(map);
			// Marking the unit old makes a later save update it rather than insert it, and clears
			// the dirty state that loading the values set.
			this.MarkOld();
		}

		#endregion
	}
}
