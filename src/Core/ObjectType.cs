/*
 * Holds the object types that are loaded for a given code. Get fills the list in-process on Client
 * or through DataPortal elsewhere, and both routes use the base class's Criteria built from the
 * code. Loaded rows become ObjectTypeEntry items through the factory that GetGetChildMethod
 * returns, and GetNewEntry appends a blank entry.
 */
using System;
using AvalancheX;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;

namespace VELVITO.Library.Core
{
    [Serializable]
    public class ObjectType : DialBase<ObjectType, ObjectTypeEntry>
    {
        /// <summary>
        /// The object type of a company contact (see <see cref="ObjectTypes"/>).
        /// </summary>
        public const int CompanyContact = (int)ObjectTypes.ContactCompany;

        #region Construction

        protected ObjectType()
            : base()
        { }

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectType(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        { }

        #endregion

        #region IDial

        /// <summary>
        /// The new entry is added to this dial before it is returned, so the caller receives an
        /// item that is already in the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            ObjectTypeEntry entry = ObjectTypeEntry.New();
            Add(entry);
            return entry;
        }

        #endregion

        #region IDialBase

        /// <summary>
        /// Gives the base class the row factory it uses when entries are loaded.
        /// </summary>
        protected override Func<AvalancheX.Data.DataMap, ObjectTypeEntry> GetGetChildMethod()
        {
            return ObjectTypeEntry.Get;
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Both branches pass the same code in a Criteria; they differ only in where the fetch
        /// runs.
        /// </summary>
        public static ObjectType Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var dial = new ObjectType();
                dial.Fetch(new Criteria(code));
                return dial;
            }
            return DataPortal.Fetch<ObjectType>(new Criteria(code));
        }

        #endregion
    }
}
