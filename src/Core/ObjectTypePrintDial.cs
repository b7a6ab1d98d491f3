/*
 * Holds print templates per object type, loaded for a given code, and GetEntry picks one template
 * for an object type, template code and owner. Get and GetAsync fetch in-process on Client, with
 * GetAsync doing so on a thread-pool task, and through DataPortal elsewhere. Loaded rows become
 * ObjectTypePrintDialEntry items through GetGetChildMethod.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectTypePrintDial : DialBase<ObjectTypePrintDial, ObjectTypePrintDialEntry>
    {
        public ObjectTypePrintDialEntry GetEntry(int idObjectType, string templateCode, int idOwner)
        {
            // A null or empty template code switches to default mode, where default flags replace
            // matching by code.
            bool isDefault = string.IsNullOrEmpty(templateCode);
            // Candidates are sorted by GetOrder, so an owner default wins over a global default,
            // which wins over the rest. The first candidate is returned, or null if none match.
            // Example: for type 5, entry A is IsDefault, and entry B is not IsDefault but is the
            // default for owner 7. GetEntry(5, null, 7) returns B (order 0 against 1), while
            // GetEntry(5, null, 8) returns A, since B is not a candidate for owner 8.
            return this.Where(i => i.IDObjectType == idObjectType && (
                (!isDefault && i.Code == templateCode) || (isDefault && i.IsDefaultOrOwnerDefault(idOwner))
                )).OrderBy(i => i.GetOrder(idOwner)).FirstOrDefault();
        }

        #region IDial

        public override IDialEntry GetNewEntry()
        {
            ObjectTypePrintDialEntry entry = ObjectTypePrintDialEntry.New();
            Add(entry);
            return entry;
        }

        #endregion
        
        #region Factory methods

        public static ObjectTypePrintDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var dial = new ObjectTypePrintDial();
                dial.Fetch(new DialBase<ObjectTypePrintDial, ObjectTypePrintDialEntry>.Criteria(code));
                return dial;
            }
            return DataPortal.Fetch<ObjectTypePrintDial>(new DialBase<ObjectTypePrintDial, ObjectTypePrintDialEntry>.Criteria(code));
        }

        public static Task<ObjectTypePrintDial> GetAsync(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                // The task creates and fills a new dial, so nothing is shared with the calling
                // thread.
                return Task.Run( () => {
                    var dial = new ObjectTypePrintDial();
                    dial.Fetch(new DialBase<ObjectTypePrintDial, ObjectTypePrintDialEntry>.Criteria(code));
                    return dial;
                });
            }
            return DataPortal.FetchAsync<ObjectTypePrintDial>(new DialBase<ObjectTypePrintDial, ObjectTypePrintDialEntry>.Criteria(code));
        }

        #endregion
        
        #region Construction
        private ObjectTypePrintDial()
            : base() { }

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectTypePrintDial(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context) { }

        #endregion

        #region IDialBase

        protected override Func<AvalancheX.Data.DataMap, ObjectTypePrintDialEntry> GetGetChildMethod()
        {
            return ObjectTypePrintDialEntry.Get;
        }

        #endregion
    }
}
