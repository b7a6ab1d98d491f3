/*
 * Provides the lookup list of vehicle models, whose entries carry the ID of the model series they
 * belong to. Entries come only from internal factories: New for blank entries that GetNewEntry
 * adds to the list, and Get, which GetGetChildMethod hands to the base class to build entries from
 * DataMap rows. GetNullEntry builds a detached placeholder entry for a no-value choice. Get loads
 * a list by code, directly on the client and through the DataPortal elsewhere.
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
    public sealed class VehicleModelDialEntry
        : AvalancheX.Tools.DialEntryBase<VehicleModelDialEntry>
    {
        /// <summary>
        /// Links each model to its model series by ID; the property is read-only, so callers cannot
        /// change it.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDVehicleModelSerieProperty = RegisterProperty<int>(p => p.IDVehicleModelSerie);
        public int IDVehicleModelSerie
        {
            get { return this.ReadProperty(IDVehicleModelSerieProperty); }
        }

        /// <summary>
        /// Builds an entry that is not added to any list, with Int32.MinValue as its ID, an empty
        /// code and the shared resource text as its name, giving a no-selection choice that sits
        /// apart from loaded rows.
        /// </summary>
        public static VehicleModelDialEntry GetNullEntry()
        {
            VehicleModelDialEntry entry = new VehicleModelDialEntry();
            entry.ID = Int32.MinValue;
            entry.Code = String.Empty;
            entry.Name = AvalancheX.Properties.Resources.NullValueItemName;
            return entry;
        }

        #region Factory Methods

        internal static VehicleModelDialEntry New()
        {
            return new VehicleModelDialEntry();
        }

        internal static VehicleModelDialEntry Get(DataMap map)
        {
            return new VehicleModelDialEntry(map);
        }

        #endregion

        #region Constructor

        private VehicleModelDialEntry()
        { /* Require use of factory methods */ }

        private VehicleModelDialEntry(DataMap map)
            : base(map)
        { /* Require use of factory methods */ }

        private VehicleModelDialEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Require use of factory methods */ }

		#endregion
    }


    [Serializable]
    public sealed class VehicleModelDial 
        : AvalancheX.Tools.DialBase<VehicleModelDial, VehicleModelDialEntry>
	{
        #region Factory Methods

        /// <summary>
        /// Creates a blank entry and adds it to this list before returning it, so the returned
        /// entry is already owned by the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            VehicleModelDialEntry item = VehicleModelDialEntry.New();
            base.Add(item);
            return item;
        }

        public static VehicleModelDial Get(string code)
        {
			// On the client the list is created and fetched in-process; in any other location the
			// same Criteria go to DataPortal.Fetch.
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
			{
				VehicleModelDial item = new VehicleModelDial();
				item.Fetch(new Criteria(code));
				return item;
			}
					
			return DataPortal.Fetch<VehicleModelDial>(new Criteria(code));
		}

        private VehicleModelDial()
        { /* require use of factory method */ }

        private VehicleModelDial(SerializationInfo info, StreamingContext context)
           : base(info, context)
        { }

        #endregion

		/// <summary>
		/// Returns the internal Get as the converter the base class applies to each DataMap, so
		/// entries are only built through this factory.
		/// </summary>
		protected override Func<DataMap, VehicleModelDialEntry> GetGetChildMethod()
		{
			return VehicleModelDialEntry.Get;
		}
	}
}
