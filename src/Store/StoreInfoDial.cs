/*
 * Looks up entries of a dial loaded by name through ToolSupport, and builds this dial type either
 * directly on the server or through the DataPortal from elsewhere. The static lookups search that
 * loaded dial for one branch's default store ID. Get, GetNewEntry and GetGetChildMethod cover
 * fetching the dial, adding entries and turning DataMap rows into StoreInfoDialEntry objects.
 */
using AvalancheX;
using AvalancheX.Tools;
using AvalancheX.Components;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Linq;
using System.Threading.Tasks;
using BRATEREX.Library.Properties;
using VELVITO.Library;
using System.Runtime.Serialization;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;

namespace VELVITO.Library.Store {
    [Serializable]
    public class StoreInfoDial : DialBase<StoreInfoDial, StoreInfoDialEntry> {
        public static int GetDefaultIDStoreVehicleWheels(int idOwnerBranch) {
            // Returns the ID of the first entry whose role, descriptor type and store type equal
            // the fixed values and whose branch is idOwnerBranch. With no match, the ?. yields
            // null and the result falls back to int.MinValue.
            return ((StoreInfoDial)ToolSupport.GetDial("StoreInfoDialX")).FirstOrDefault(i => i.IDStoreRole == 60 && i.IDStoreDescriptorType == 20 && i.IDStoreType == 100 && i.IDBranch == idOwnerBranch)?.ID ?? int.MinValue;
        }

        /// <summary>
        /// Uses the same filter as the synchronous version but awaits the dial load, so both
        /// versions must be edited together to stay in step.
        /// </summary>
        public static async Task<int> GetDefaultIDStoreVehicleWheelsAsync(int idOwnerBranch) {
            return ((StoreInfoDial)await ToolSupport.GetDialAsync("StoreInfoDialX")).FirstOrDefault(i => i.IDStoreRole == 60 && i.IDStoreDescriptorType == 20 && i.IDStoreType == 100 && i.IDBranch == idOwnerBranch)?.ID ?? int.MinValue;
        }

        public override IDialEntry GetNewEntry() {
            var entry = StoreInfoDialEntry.New();
            // The new entry is added to this dial before it is returned, so the caller gets an
            // entry that is already in the list.
            this.Add(entry);
            return entry;
        }


        #region  Factory Methods
        /// <summary>
        /// On the server the dial is fetched in place. Elsewhere the same Criteria goes through
        /// DataPortal.Fetch.
        /// </summary>
        public static StoreInfoDial Get(string code) {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                var dial = new StoreInfoDial();
                dial.Fetch(new Criteria(code));
                return (dial);
            } else
                return (DataPortal.Fetch<StoreInfoDial>(new Criteria(code)));
        }
        #endregion //Factory Methods

        #region  Constructors
        protected StoreInfoDial() : base() {
            /* require use of factory method */
        }
        #endregion //Constructors

        #region  Serialization Constructors
        private StoreInfoDial(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
        #endregion //Serialization Constructors

        protected override Func<DataMap, StoreInfoDialEntry> GetGetChildMethod() {
            // Hands back StoreInfoDialEntry.Get as the function that builds one entry from a
            // DataMap.
            return StoreInfoDialEntry.Get;
        }
    }
}
