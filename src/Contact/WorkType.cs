/*
 * Defines a list of work types and its entry type. Each entry adds to its base an int array of
 * linked work-source type ids, converted on fetch through ListConverter<int>. Get fetches directly
 * on the server and through DataPortal elsewhere, and GetGetChildMethod gives the base class the
 * factory that turns each row into an entry.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class WorkTypeEntry : DialEntryBase<WorkTypeEntry>
    {
        /// <summary>
        /// The registration's default is an empty array, so an entry whose row lacks this value
        /// still returns an array rather than null.
        /// </summary>
        private static IPropertyInfo<int[]> IDWorkSourceTypeListProperty = RegisterProperty(p => p.IDWorkSourceTypeList, string.Empty, Array.Empty<int>(),
            new PropertyMetadata.Fetch { Converter = ListConverter<int>.Instance });
        public int[] IDWorkSourceTypeList
        {
            get => ReadProperty(IDWorkSourceTypeListProperty);
            private set => LoadProperty(IDWorkSourceTypeListProperty, value);
        }

        internal static WorkTypeEntry New() { return new WorkTypeEntry(); }
        /// <summary>
        /// New serves GetNewEntry; Get builds an entry from a fetched row.
        /// </summary>
        internal static WorkTypeEntry Get(DataMap map) { return new WorkTypeEntry(map); }

        private WorkTypeEntry()
        { }

        private WorkTypeEntry(DataMap map) : base(map)
        { }

        private WorkTypeEntry(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    [Serializable]
    public sealed class WorkTypeDial : DialBase<WorkTypeDial, WorkTypeEntry>
    {
        /// <summary>
        /// Adds the blank entry to this list before returning it.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var child = WorkTypeEntry.New();

            Add(child);

            return child;
        }

        /// <summary>
        /// On the server a new list is filled in place; in other execution locations the same
        /// Criteria goes through DataPortal.Fetch.
        /// </summary>
        public static WorkTypeDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var entities = new WorkTypeDial();

                entities.Fetch(new Criteria(code));

                return entities;
            }
            else
                return DataPortal.Fetch<WorkTypeDial>(new Criteria(code));
        }

        protected override Func<DataMap, WorkTypeEntry> GetGetChildMethod()
        {
            return WorkTypeEntry.Get;
        }

        private WorkTypeDial()
        { }

        private WorkTypeDial(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
