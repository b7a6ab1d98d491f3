/*
 * Defines a read-only dial entry for document price types and the collection that loads those
 * entries. No property of an entry has a setter: every value comes from the DataMap handed to the
 * base constructor. The collection turns each fetched map into an entry through the factory it
 * gives its base class. Get decides whether the fetch runs in this process or goes through the
 * data portal.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;
using static AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class DocPriceType : DialEntryBase<DocPriceType>
    {
        /// <summary>
        /// None of these properties can be set in this class; all values come only from the map
        /// passed to Get.
        /// </summary>
        protected static IPropertyInfo<int> IDPriceRoundRoleInclVATProperty = RegisterProperty<int>(p => p.IDPriceRoundRoleInclVAT, new Insert(false), new Update(false));
        public int IDPriceRoundRoleInclVAT { get { return ReadProperty(IDPriceRoundRoleInclVATProperty); } }

        protected static IPropertyInfo<int> IDPriceRoundRoleExclVATProperty = RegisterProperty<int>(p => p.IDPriceRoundRoleExclVAT, new Insert(false), new Update(false));
        public int IDPriceRoundRoleExclVAT { get { return ReadProperty(IDPriceRoundRoleExclVATProperty); } }

        /// <summary>
        /// DisplayNameProperty has no public property of its own. It is registered against
        /// DisplayText, and the DisplayText override reads it back.
        /// </summary>
        protected static IPropertyInfo<string> DisplayNameProperty = RegisterProperty<string>(p => p.DisplayText, new Insert(false), new Update(false));

        protected static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, new Insert(false), new Update(false));
        public string Description { get { return ReadProperty(DescriptionProperty); } }

        protected static IPropertyInfo<int> IDPriceRoleProperty = RegisterProperty<int>(p => p.IDPriceRole, new Insert(false), new Update(false));
        public int IDPriceRole { get { return ReadProperty(IDPriceRoleProperty); } }

        public override string DisplayText => ReadProperty(DisplayNameProperty);

        internal static DocPriceType New()
        {
            return new DocPriceType();
        }

        internal static DocPriceType Get(DataMap map)
        {
            return new DocPriceType(map);
        }

        private DocPriceType(DataMap map) : base(map) { }
        private DocPriceType() : base() { }
        private DocPriceType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public sealed class DocPriceTypeCollection : DialBase<DocPriceTypeCollection, DocPriceType>
    {
        /// <summary>
        /// Adds the new entry to this collection before returning it, so the caller gets an entry
        /// that is already a member.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var pt = DocPriceType.New();
            Add(pt);

            return pt;
        }

        /// <summary>
        /// Supplies the factory from DataMap to entry, and DocPriceType.Get wraps each map in a new
        /// entry.
        /// </summary>
        protected override Func<DataMap, DocPriceType> GetGetChildMethod()
        {
            return DocPriceType.Get;
        }

        private DocPriceTypeCollection() : base() { }
        private DocPriceTypeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// On the client the collection is built and fetched in this process. Anywhere else the
        /// same criteria go through DataPortal.Fetch.
        /// </summary>
        public static DocPriceTypeCollection Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var col = new DocPriceTypeCollection();
                col.Fetch(new Criteria(code));

                return col;
            }

            return DataPortal.Fetch<DocPriceTypeCollection>(new Criteria(code));
        }
    }
}
