/*
 * Defines a list of work-source entries and the entry type it holds. Each entry exposes read-only
 * values loaded by its base class from a DataMap row; the two id lists are converted through
 * ListConverter<int> and default to empty arrays. WorkSourceDial.Get fills a new list directly
 * when running on the server and goes through DataPortal elsewhere. GetGetChildMethod supplies
 * WorkSourceEntry.Get as the factory that turns each row into an entry, and GetNewEntry appends a
 * blank entry to the list.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using Newtonsoft.Json.Linq;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class WorkSourceEntry : DialEntryBase<WorkSourceEntry>
    {
        private const int MinValue = int.MinValue;

        private static IPropertyInfo<int> IDWorkSourceTypeProperty = RegisterProperty<int>(p => p.IDWorkSourceType);
        public int IDWorkSourceType
        {
            get => ReadProperty(IDWorkSourceTypeProperty);
        }

        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact
        {
            get => ReadProperty(IDContactProperty);
        }

        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
        public int IDState
        {
            get => ReadProperty(IDStateProperty);
        }

        /// <summary>
        /// The registration's default is an empty array rather than null, and the converter turns
        /// the fetched value into an int array.
        /// </summary>
        private static IPropertyInfo<int[]> IDWorkTypeListProperty = RegisterProperty(p => p.IDWorkTypeList, string.Empty, Array.Empty<int>(),
            new PropertyMetadata.Fetch { Converter = ListConverter<int>.Instance });
        public int[] IDWorkTypeList
        {
            get => ReadProperty(IDWorkTypeListProperty);
            private set => LoadProperty(IDWorkTypeListProperty, value);
        }

        private static IPropertyInfo<int[]> IDWorkSourceWorkerListProperty = RegisterProperty(p => p.IDWorkSourceWorkerList, string.Empty, Array.Empty<int>(),
            new PropertyMetadata.Fetch { Converter = ListConverter<int>.Instance });
        public int[] IDWorkSourceWorkerList
        {
            get => ReadProperty(IDWorkSourceWorkerListProperty);
        }

        private static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);
        public int IDBranch
        {
            get => ReadProperty(IDBranchProperty);
        }

        /// <summary>
        /// Runs the base loading first so IDState is populated before it is tested. For example, a
        /// state of -1 makes the entry unselectable, while 0 or above keeps it selectable.
        /// </summary>
        protected override void FetchValues(DataMap map)
        {
            base.FetchValues(map);

            IsSelectable = (IDState > -1);
        }

        /// <summary>
        /// New creates a blank entry for GetNewEntry; Get builds one from a fetched row for the
        /// list.
        /// </summary>
        internal static WorkSourceEntry New() { return new WorkSourceEntry(); }
        internal static WorkSourceEntry Get(DataMap map) { return new WorkSourceEntry(map); }

        private WorkSourceEntry()
        { }

        private WorkSourceEntry(DataMap map) : base(map)
        { }

        private WorkSourceEntry(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    [Serializable]
    public sealed class WorkSourceDial : DialBase<WorkSourceDial, WorkSourceEntry>
    {
        /// <summary>
        /// Creates a blank entry, adds it to this list, and returns it so the caller can fill it
        /// in.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var child = WorkSourceEntry.New();

            Add(child);

            return child;
        }

        /// <summary>
        /// On the server the list is built and fetched in place. In any other location the same
        /// Criteria is sent through DataPortal.Fetch.
        /// </summary>
        public static WorkSourceDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var entities = new WorkSourceDial();

                entities.Fetch(new Criteria(code));

                return entities;
            }
            else
                return DataPortal.Fetch<WorkSourceDial>(new Criteria(code));
        }

        /// <summary>
        /// Hands the base class the factory it uses to build one entry per fetched row.
        /// </summary>
        protected override Func<DataMap, WorkSourceEntry> GetGetChildMethod()
        {
            return WorkSourceEntry.Get;
        }

        private WorkSourceDial()
        { }
        
        private WorkSourceDial(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
