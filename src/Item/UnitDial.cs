/*
 * Lookup list ("dial") of units whose entries add indivisible amount, a measures flag and an
 * object type to the base entry fields. UnitDial.Get loads the list for a code: on the server it
 * calls Fetch directly, elsewhere it goes through DataPortal. Entries are built from DataMap rows
 * through the delegate from GetGetChildMethod, and GetNewEntry appends a blank entry.
 */
using AvalancheX;
using AvalancheX.Business;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class UnitDialEntry : DialEntryBase<UnitDialEntry>
    {
        #region Properties

        /// <summary>
        /// These properties have no setters here; their values come through the DataMap
        /// constructor.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> IndivisibleAmountProperty = RegisterProperty<decimal>(p => p.IndivisibleAmount);

        public decimal IndivisibleAmount
        {
            get { return ReadProperty(IndivisibleAmountProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<bool> HasMeasuresProperty = RegisterProperty<bool>(p => p.HasMeasures);

        public bool HasMeasures
        {
            get { return ReadProperty(HasMeasuresProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }
        #endregion Properties

        #region Data access

        internal static UnitDialEntry New()
        {
            return new UnitDialEntry();
        }

        internal static UnitDialEntry Empty()
        {
            // The empty choice uses ID int.MinValue with empty code and name.
            return new UnitDialEntry { ID = int.MinValue, Code = string.Empty, Name = string.Empty };
        }

        internal static UnitDialEntry Get(DataMap map)
        {
            return new UnitDialEntry(map);
        }

        #endregion Data access

        #region Constructors

        private UnitDialEntry()
        {
        }

        private UnitDialEntry(DataMap map) : base(map)
        {
        }

        private UnitDialEntry(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion Constructors
    }

    /// <summary>
    /// Dial of Units
    /// </summary>
    [Serializable]
    public sealed class UnitDial : DialBase<UnitDial, UnitDialEntry>
    {
        public override IDialEntry GetNewEntry()
        {
            UnitDialEntry entry = UnitDialEntry.New();
            // The new entry is added to the dial before it is returned, so the caller gets an
            // entry that is already in the list.
            Add(entry);
            return entry;
        }

        protected override Func<DataMap, UnitDialEntry> GetGetChildMethod()
        {
            // Method group for the static Get factory; the base class uses it to build one entry
            // from each DataMap.
            return UnitDialEntry.Get;
        }

        public static UnitDial Get(string code)
        {
            // On the server the dial fetches itself directly with the same Criteria, skipping the
            // DataPortal call used elsewhere.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                UnitDial dial = new UnitDial();
                dial.Fetch(new UnitDial.Criteria(code));
                return dial;
            }
            else
            {
                return DataPortal.Fetch<UnitDial>(new UnitDial.Criteria(code));
            }            
        }

        /// <summary>
        /// Private constructors: instances come only from Get or from the data portal during
        /// deserialization.
        /// </summary>
        private UnitDial()
        {
        }

        private UnitDial(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
