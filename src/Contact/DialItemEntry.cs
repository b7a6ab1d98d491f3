/*
 * Provides a read-only lookup list of vehicle kinds and its entry type, where each entry adds a
 * wheel count to the fields it inherits from DialEntryBase. Entries come only from the internal
 * factories: New makes the blank entries that GetNewEntry adds to the list, and Get is handed to
 * the base class through GetGetChildMethod to build an entry from each DataMap. The static Get and
 * GetAsync load a list by code, in-process on the client and through the DataPortal anywhere else.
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
    public sealed class VehicleKindDialEntry
        : AvalancheX.Tools.DialEntryBase<VehicleKindDialEntry>
    {
        /// <summary>
        /// Registered once per type so ReadProperty can find the value in the field manager; the
        /// public property has no setter, so callers cannot change the wheel count.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> WheelCountProperty = RegisterProperty<int>(p => p.WheelCount);
        public int WheelCount
        {
            get { return this.ReadProperty(WheelCountProperty); }
        }

        #region Factory Methods

        internal static VehicleKindDialEntry New()
        {
            return new VehicleKindDialEntry();
        }

        internal static VehicleKindDialEntry Get(DataMap map)
        {
            return new VehicleKindDialEntry(map);
        }

        #endregion

        #region Constructor

        private VehicleKindDialEntry()
        { /* Require use of factory methods */ }

        private VehicleKindDialEntry(DataMap map)
            : base(map)
        { /* Require use of factory methods */ }

        private VehicleKindDialEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Require use of factory methods */ }

		#endregion
    }


    [Serializable]
    public sealed class VehicleKindDial
        : AvalancheX.Tools.DialBase<VehicleKindDial, VehicleKindDialEntry>
	{
        #region Factory Methods

        /// <summary>
        /// Adds the blank entry to this list before returning it, so the caller receives an entry
        /// that already belongs to the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            VehicleKindDialEntry item = VehicleKindDialEntry.New();
            base.Add(item);
            return item;
        }

        public static VehicleKindDial Get(string code)
        {
			// On the client the list is built and fetched directly in this process; in any other
			// location the request goes through DataPortal.Fetch with the same Criteria.
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
			{
				VehicleKindDial item = new VehicleKindDial();
				item.Fetch(new Criteria(code));
				return item;
			}
					
			return DataPortal.Fetch<VehicleKindDial>(new Criteria(code));
		}

        public static System.Threading.Tasks.Task<VehicleKindDial> GetAsync(string code)
		{
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
			{
                // Task.Run puts the client-side fetch on a thread-pool thread so both paths give
                // the caller a Task, matching the DataPortal.FetchAsync path below.
                return System.Threading.Tasks.Task.Run(() =>
                {
                    VehicleKindDial item = new VehicleKindDial();
                    item.Fetch(new Criteria(code));
                    return item;
                });
            }

            return DataPortal.FetchAsync<VehicleKindDial>(new Criteria(code));
        }

        private VehicleKindDial()
        { /* require use of factory method */ }

        private VehicleKindDial(SerializationInfo info, StreamingContext context)
           : base(info, context)
        { }

        #endregion

		/// <summary>
		/// Gives the base class a DataMap-to-entry converter; passing the internal Get keeps entry
		/// construction inside this assembly.
		/// </summary>
		protected override Func<DataMap, VehicleKindDialEntry> GetGetChildMethod()
		{
			return VehicleKindDialEntry.Get;
		}
	}
}
