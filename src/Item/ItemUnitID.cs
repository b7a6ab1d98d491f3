/*
 * Holds, for one item, a "from" unit and a "to" unit, each with a unit role, an amount from and to
 * value, and an indivisible amount. The only way to create one is the internal Get(DataMap), which
 * runs the private constructor and then Fetch. Fetch fills every registered property from the map
 * with FetchValues and then calls MarkOld, so the object counts as existing rather than new. None
 * of the properties has a setter, so the values change only through another fetch from a DataMap.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using AvalancheX.Validation;

namespace VELVITO.Library.Item
{
	/// <summary>
	/// ItemUnitID (editable child object).<br/>
	/// This is a generated <see cref="ItemUnitID"/> business object.
	/// </summary>
	[Serializable]
    public sealed class ItemUnitID : AvalancheX.BusinessBase<ItemUnitID>  // ItemUnitID
	{
		#region Properties and Methods

		#region Properties

		/// <summary>
		/// Every property here is getter-only, and its value arrives only from FetchValues in
		/// Fetch.
		/// </summary>
		private static readonly IPropertyInfo<Int32> IDItemProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Int32>(p => p.IDItem);
		public Int32 IDItem
		{
			get { return ReadProperty<Int32>(IDItemProperty); }
		} // IDItem

		private static readonly IPropertyInfo<Int32> IDUnitFromProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Int32>(p => p.IDUnitFrom);
		public Int32 IDUnitFrom
		{
			get { return ReadProperty<Int32>(IDUnitFromProperty); }
		} // IDUnitFrom

		private static readonly IPropertyInfo<Int32> IDUnitRoleFromProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Int32>(p => p.IDUnitRoleFrom);
		public Int32 IDUnitRoleFrom
		{
			get { return ReadProperty<Int32>(IDUnitRoleFromProperty); }
		} // IDUnitRoleFrom

		private static readonly IPropertyInfo<Decimal> UnitFromAmountFromProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Decimal>(p => p.UnitFromAmountFrom);
		public Decimal UnitFromAmountFrom
		{
			get { return ReadProperty<Decimal>(UnitFromAmountFromProperty); }
		} // UnitFromAmountFrom

		private static readonly IPropertyInfo<Decimal> UnitFromAmountToProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Decimal>(p => p.UnitFromAmountTo);
		public Decimal UnitFromAmountTo
		{
			get { return ReadProperty<Decimal>(UnitFromAmountToProperty); }
		} // UnitFromAmountTo

		private static readonly IPropertyInfo<Decimal> UnitFromIndivisibleAmountProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Decimal>(p => p.UnitFromIndivisibleAmount);
		public Decimal UnitFromIndivisibleAmount
		{
			get { return ReadProperty<Decimal>(UnitFromIndivisibleAmountProperty); }
		} // UnitFromIndivisibleAmount

		private static readonly IPropertyInfo<Int32> IDUnitToProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Int32>(p => p.IDUnitTo);
		public Int32 IDUnitTo
		{
			get { return ReadProperty<Int32>(IDUnitToProperty); }
		} // IDUnitTo

		private static readonly IPropertyInfo<Int32> IDUnitRoleToProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Int32>(p => p.IDUnitRoleTo);
		public Int32 IDUnitRoleTo
		{
			get { return ReadProperty<Int32>(IDUnitRoleToProperty); }
		} // IDUnitRoleTo

		private static readonly IPropertyInfo<Decimal> UnitToAmountFromProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Decimal>(p => p.UnitToAmountFrom);
		public Decimal UnitToAmountFrom
		{
			get { return ReadProperty<Decimal>(UnitToAmountFromProperty); }
		} // UnitToAmountFrom

		private static readonly IPropertyInfo<Decimal> UnitToAmountToProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Decimal>(p => p.UnitToAmountTo);
		public Decimal UnitToAmountTo
		{
			get { return ReadProperty<Decimal>(UnitToAmountToProperty); }
		} // UnitToAmountTo

		private static readonly IPropertyInfo<Decimal> UnitToIndivisibleAmountProperty = ManagedObjectBase<ItemUnitID>.RegisterProperty<Decimal>(p => p.UnitToIndivisibleAmount);
		public Decimal UnitToIndivisibleAmount
		{
			get { return ReadProperty<Decimal>(UnitToIndivisibleAmountProperty); }
		} // UnitToIndivisibleAmount
		#endregion

		#region Factory Methods
		/// <summary>
		/// Get is internal, so only code in the same assembly can build an ItemUnitID from a
		/// DataMap.
		/// </summary>
		internal static ItemUnitID Get(DataMap map)
		{
			return new ItemUnitID(map);
		}
		#endregion

		#region Constructor
		private ItemUnitID(DataMap map)
		{
			Fetch(map);
		}

		/// <summary>
		/// The parameterless constructor leaves every property at its default value, and nothing
		/// shown here calls it.
		/// </summary>
		private ItemUnitID()
		{
		}

		/// <summary>
		/// The serialization constructor restores state through the base class, as the Serializable
		/// attribute requires.
		/// </summary>
		private ItemUnitID(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		#region Data Access
		/// <summary>
		/// FetchValues copies the map into the registered properties; MarkOld then clears the new
		/// and dirty state so the object is treated as loaded.
		/// </summary>
		private void Fetch(DataMap map)
		{
			this.FetchValues(map);
			MarkOld();
		}
		#endregion

		#endregion

	}

}
