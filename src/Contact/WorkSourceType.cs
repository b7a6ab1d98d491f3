/*
 * Defines a tree-shaped list of work-source types and its entry type, both of which take all their
 * values and behaviour from the tree base classes. Get fetches in place on the server and through
 * DataPortal elsewhere, and GetGetChildMethod supplies the factory that turns each fetched row
 * into an entry.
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
    public sealed class WorkSourceTypeEntry : TreeBase<WorkSourceTypeEntry>
    {
        /// <summary>
        /// New serves GetNewEntry; Get wraps a fetched row.
        /// </summary>
        internal static WorkSourceTypeEntry New() { return new WorkSourceTypeEntry(); }
        internal static WorkSourceTypeEntry Get(DataMap map) { return new WorkSourceTypeEntry(map); }

        private WorkSourceTypeEntry()
        { }

        private WorkSourceTypeEntry(DataMap map) : base(map)
        { }

        private WorkSourceTypeEntry(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    [Serializable]
    public sealed class WorkSourceTypeDial : TreeCollectionBase<WorkSourceTypeDial, WorkSourceTypeEntry>
    {
        /// <summary>
        /// Appends a blank entry to this collection and returns it for filling.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var child = WorkSourceTypeEntry.New();

            Add(child);

            return child;
        }

        /// <summary>
        /// The Criteria built from the code is the same whether the fetch runs in place or through
        /// DataPortal.
        /// </summary>
        public static WorkSourceTypeDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var entities = new WorkSourceTypeDial();

                entities.Fetch(new Criteria(code));

                return entities;
            }
            else
                return DataPortal.Fetch<WorkSourceTypeDial>(new Criteria(code));
        }

        protected override Func<DataMap, WorkSourceTypeEntry> GetGetChildMethod()
        {
            return WorkSourceTypeEntry.Get;
        }

        private WorkSourceTypeDial()
        { }

        private WorkSourceTypeDial(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
