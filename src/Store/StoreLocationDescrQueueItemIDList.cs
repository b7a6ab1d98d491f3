/*
 * Runs one stored-procedure query and returns a list of item ID and amount pairs. The static
 * Execute checks the two required arrays, puts all filters into a private instance and passes it
 * to DataPortal.Execute. The DataPortalExecute override forwards to the private Execute, which
 * builds the parameter map from the stored properties, fetches rows and fills Result. The static
 * caller then reads Result from the command object that DataPortal.Execute returns. Every property
 * has a private setter, and only the constructor sets them, so the filters are fixed once the
 * command is built.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace VELVITO.Library.Store {
    [Serializable]
    public sealed class StoreLocationDescrQueueItemIDList : CommandBase<StoreLocationDescrQueueItemIDList> {
        /// <summary>
        /// Holds one (IDItem, Amount) tuple per fetched row, in the order the rows come back, and
        /// stays unset until the private Execute runs.
        /// </summary>
        private static IPropertyInfo<List<Tuple<int, decimal>>> ResultProperty = RegisterProperty<List<Tuple<int, decimal>>>(p => p.Result);
        private static IPropertyInfo<int[]> IDContactListProperty = RegisterProperty<int[]>(p => p.IDContactList);
        private static IPropertyInfo<int[]> IDStoreTypeListProperty = RegisterProperty<int[]>(p => p.IDStoreTypeList);
        private static IPropertyInfo<bool> OnStoreOnlyProperty = RegisterProperty<bool>(p => p.OnStoreOnly);
        private static IPropertyInfo<bool> ReplaceFreeItemProperty = RegisterProperty<bool>(p => p.ReplaceFreeItem);
        private static IPropertyInfo<bool> IncludeSetProperty = RegisterProperty<bool>(p => p.IncludeSet);
        private static IPropertyInfo<int[]> IDItemListProperty = RegisterProperty<int[]>(p => p.IDItemList);
        /// <summary>
        /// int.MinValue is the "no flag given" value: the private Execute leaves the
        /// ContactLocationUsageFlag parameter out in that case, so int.MinValue itself can never be
        /// sent as a real flag.
        /// </summary>
        private static IPropertyInfo<int> ContactLocationUsageFlagProperty = RegisterProperty<int>(p => p.ContactLocationUsageFlag);
        public int ContactLocationUsageFlag {
            get { return ReadProperty(ContactLocationUsageFlagProperty); }
            private set { LoadProperty(ContactLocationUsageFlagProperty, value); }
        }
        public int[] IDItemList {
            get { return ReadProperty(IDItemListProperty); }
            private set { LoadProperty(IDItemListProperty, value); }
        }
        public bool IncludeSet {
            get { return ReadProperty(IncludeSetProperty); }
            private set { LoadProperty(IncludeSetProperty, value); }
        }
        public bool ReplaceFreeItem {
            get { return ReadProperty(ReplaceFreeItemProperty); }
            private set { LoadProperty(ReplaceFreeItemProperty, value); }
        }
        public bool OnStoreOnly {
            get { return ReadProperty(OnStoreOnlyProperty); }
            private set { LoadProperty(OnStoreOnlyProperty, value); }
        }
        public int[] IDStoreTypeList {
            get { return ReadProperty(IDStoreTypeListProperty); }
            private set { LoadProperty(IDStoreTypeListProperty, value); }
        }
        public int[] IDContactList {
            get { return ReadProperty(IDContactListProperty); }
            private set { LoadProperty(IDContactListProperty, value); }
        }
        public List<Tuple<int, decimal>> Result {
            get { return ReadProperty(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        /// <summary>
        /// Only idContactList and idStoreTypeList are required. idItemList may stay null and
        /// contactLocationUsageFlag may keep its int.MinValue default, and either one then leaves
        /// its filter out of the query.
        /// </summary>
        public static List<Tuple<int, decimal>> Execute(int[] idContactList, int[] idStoreTypeList, bool onStoreOnly, bool replaceFreeItem, bool includeSet = true, int[] idItemList = null, int contactLocationUsageFlag = int.MinValue) {
            if (idContactList == null) {
                throw new ArgumentNullException(nameof(idContactList));
            }
            if (idStoreTypeList == null) {
                throw new ArgumentNullException(nameof(idStoreTypeList));
            }
            StoreLocationDescrQueueItemIDList cmd = new StoreLocationDescrQueueItemIDList(idContactList, idStoreTypeList, onStoreOnly, replaceFreeItem, includeSet, idItemList, contactLocationUsageFlag);
            return DataPortal.Execute<StoreLocationDescrQueueItemIDList>(cmd).Result;
        }
        private StoreLocationDescrQueueItemIDList(int[] idContactList, int[] idStoreTypeList, bool onStoreOnly, bool replaceFreeItem, bool includeSet, int[] idItemList, int contactLocationUsageFlag) {
            this.IDContactList = idContactList;
            this.IDStoreTypeList = idStoreTypeList;
            this.OnStoreOnly = onStoreOnly;
            this.ReplaceFreeItem = replaceFreeItem;
            this.IncludeSet = includeSet;
            this.IDItemList = idItemList;
            this.ContactLocationUsageFlag = contactLocationUsageFlag;
        }
        /// <summary>
        /// Deserialization constructor that passes everything to the base and sets nothing itself.
        /// </summary>
        private StoreLocationDescrQueueItemIDList(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private void Execute() {
            IPersister p = ServiceProvider.GetService<IPersister>();
            // Capacity 7 matches the most parameters that can be added: five always, plus
            // IDItemList and ContactLocationUsageFlag when given.
            var par = new DataMap(7);
            // The two required arrays are sent under the names IDContactTable and
            // IDStoreTypeTable, which differ from their property names.
            par.Add("IDContactTable", this.IDContactList);
            par.Add("IDStoreTypeTable", this.IDStoreTypeList);
            par.Add("OnStoreOnly", this.OnStoreOnly);
            par.Add("ReplaceFreeItem", this.ReplaceFreeItem);
            par.Add("IncludeSet", this.IncludeSet);
            // A null IDItemList adds no parameter at all rather than a null value.
            if (this.IDItemList != null) {
                par.Add("IDItemList", this.IDItemList);
            }
            if (this.ContactLocationUsageFlag != int.MinValue) {
                par.Add("ContactLocationUsageFlag", this.ContactLocationUsageFlag);
            }
            // Only IDItem and Amount are mapped, and the loop below reads exactly these two keys.
            var mapList = new DataMapping[] { "IDItem", "Amount" };
            var list = p.Fetch("pStoreLocationDescrQueueItem_ID_S", mapList, par, -1);
            // Result is replaced with a fresh list on each run, so an empty result set gives an
            // empty list, not null.
            Result = new List<Tuple<int, decimal>>();
            foreach (var item in list) {
                // The casts unbox directly. A null column value throws NullReferenceException, and
                // a boxed value of another type, such as a long for IDItem, throws
                // InvalidCastException.
                Result.Add(new Tuple<int, decimal>((int)item["IDItem"], (decimal)item["Amount"]));
            }
        }

        /// <summary>
        /// Has no logic of its own and passes straight to the private Execute.
        /// </summary>
        protected override void DataPortalExecute() {
            Execute();
        }
    }
}
