/*
 * Holds one entry of the object type dial, adding a table id and a short name to the base entry
 * fields. New returns a blank entry for ObjectType.GetNewEntry, while Get builds an entry from a
 * loaded row by passing the map to the base constructor.
 */
using System;
using AvalancheX.Tools;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business;
using AvalancheX.Data;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectTypeEntry : DialEntryBase<ObjectTypeEntry>
    {
        #region Properties

        /// <summary>
        /// Read-only; the value is set only from the row passed to the map constructor.
        /// </summary>
        private static IPropertyInfo<int> IDObjectTableProperty = RegisterProperty<int>(p => p.IDObjectTable);
        public int IDObjectTable
        {
            get { return ReadProperty(IDObjectTableProperty); }
        }

        private static IPropertyInfo<string> ShortNameProperty = RegisterProperty<string>(p => p.ShortName);

        public string ShortName
        {
            get { return ReadProperty(ShortNameProperty); }
        }

        #endregion

        #region Factory

        internal static ObjectTypeEntry New()
        {
            return new ObjectTypeEntry();
        }

        internal static ObjectTypeEntry Get(DataMap map)
        {
            return new ObjectTypeEntry(map);
        }

        #endregion

        #region Construction

        private ObjectTypeEntry()
            : base()
        { }

        /// <summary>
        /// All loading of row values is left to the base constructor.
        /// </summary>
        private ObjectTypeEntry(DataMap map)
            : base(map)
        {}

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectTypeEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        { }

        #endregion
    }
}
