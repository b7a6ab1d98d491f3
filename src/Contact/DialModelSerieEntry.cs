/*
 * Provides the lookup list of vehicle model series, whose entries carry the ID of their vehicle
 * brand in addition to the inherited entry fields. Entries come only from the internal New and Get
 * factories: GetNewEntry adds a blank entry to the list, and GetGetChildMethod gives the base
 * class Get for turning DataMap rows into entries. GetNullEntry builds a detached placeholder
 * entry for a no-value choice. Get loads a list by code, directly on the client and via DataPortal
 * otherwise.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using AvalancheX.Tools;

namespace VELVITO.Library.Contact
{
	[Serializable()]
    public sealed class VehicleModelSerieDialEntry
        : AvalancheX.Tools.DialEntryBase<VehicleModelSerieDialEntry>
    {
        /// <summary>
        /// Ties each series to its brand by ID; there is no setter, so callers only read the value.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDVehicleBrandProperty = RegisterProperty<int>(p => p.IDVehicleBrand);
        public int IDVehicleBrand
        {
            get { return this.ReadProperty(IDVehicleBrandProperty); }
        }

        /// <summary>
        /// Creates an entry that belongs to no list, with ID Int32.MinValue, an empty code and the
        /// shared null-item resource text as its name, so it can stand for no selected series next
        /// to loaded rows.
        /// </summary>
        public static VehicleModelSerieDialEntry GetNullEntry()
        {
            VehicleModelSerieDialEntry entry = new VehicleModelSerieDialEntry();
            entry.ID = Int32.MinValue;
            entry.Code = String.Empty;
            entry.Name = AvalancheX.Properties.Resources.NullValueItemName;
            return entry;
        }

        #region Factory Methods

        internal static VehicleModelSerieDialEntry New()
        {
            return new VehicleModelSerieDialEntry();
        }

        internal static VehicleModelSerieDialEntry Get(DataMap map)
        {
            return new VehicleModelSerieDialEntry(map);
        }

        #endregion

        #region Constructor

        private VehicleModelSerieDialEntry()
        { /* Require use of factory methods */ }

        private VehicleModelSerieDialEntry(DataMap map)
            : base(map)
        { /* Require use of factory methods */ }

        private VehicleModelSerieDialEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Require use of factory methods */ }

		#endregion
    }


    [Serializable]
    public sealed class VehicleModelSerieDial
        : AvalancheX.Tools.DialBase<VehicleModelSerieDial, VehicleModelSerieDialEntry>
	{
        #region Factory Methods

        /// <summary>
        /// The blank entry is added to this list before it is returned, so callers edit an entry
        /// that the list already holds.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            VehicleModelSerieDialEntry item = VehicleModelSerieDialEntry.New();
            base.Add(item);
            return item;
        }

        public static VehicleModelSerieDial Get(string code)
        {
			// When running on the client, the list is created and fetched in this process; in any
			// other location the same Criteria are passed to DataPortal.Fetch.
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
			{
				VehicleModelSerieDial item = new VehicleModelSerieDial();
				item.Fetch(new Criteria(code));
				return item;
			}
					
			return DataPortal.Fetch<VehicleModelSerieDial>(new Criteria(code));
		}

        private VehicleModelSerieDial()
        { /* require use of factory method */ }

        private VehicleModelSerieDial(SerializationInfo info, StreamingContext context)
           : base(info, context)
        { }

        #endregion

		/// <summary>
		/// Hands the base class the internal Get as its DataMap-to-entry converter, keeping entry
		/// creation behind this factory.
		/// </summary>
		protected override Func<DataMap, VehicleModelSerieDialEntry> GetGetChildMethod()
		{
			return VehicleModelSerieDialEntry.Get;
		}
	}
}
