/*
 * A dial of branch entries, each linking a branch contact id to a contact and weight.
 * PriceSearchScopeCollection reads this dial to expand a branch contact into scope entries.
 */
using System;

using AvalancheX.Data;

using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Business;

namespace VELVITO.Library.PriceList
{
    [Serializable] public class PriceSearchScopeBranchDial : DialBase<PriceSearchScopeBranchDial, PriceSearchScopeBranchDialEntry>
    {
        /// <summary>
        /// The new entry is added to this dial before it is returned, so the caller receives an
        /// entry that already belongs to the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            PriceSearchScopeBranchDialEntry entry = PriceSearchScopeBranchDialEntry.New();
            Add(entry);
            return entry;
        }

        #region Factory methods

        /// <summary>
        /// On the client the dial fetches itself in-process with the code as criteria. Elsewhere
        /// the fetch goes through DataPortal.
        /// </summary>
        public static PriceSearchScopeBranchDial Get(String code)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                PriceSearchScopeBranchDial dial = new PriceSearchScopeBranchDial();
                dial.Fetch(new Criteria(code));

                return dial;
            }
            else
            {
                return DataPortal.Fetch<PriceSearchScopeBranchDial>(new Criteria(code));
            }
        }

        protected PriceSearchScopeBranchDial()
        {

        }

        #endregion

        /// <summary>
        /// Tells the base class to build each loaded entry with
        /// PriceSearchScopeBranchDialEntry.Get.
        /// </summary>
        protected override Func<DataMap, PriceSearchScopeBranchDialEntry> GetGetChildMethod()
        {
            return PriceSearchScopeBranchDialEntry.Get;
        }
    }
}
