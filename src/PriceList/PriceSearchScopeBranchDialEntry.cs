/*
 * One read-only row of the branch dial: the branch contact id, the contact it maps to, and that
 * contact's weight. Get loads the row from a DataMap and marks it old. New returns an empty entry
 * for GetNewEntry.
 */
using System;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;

namespace VELVITO.Library.PriceList
{
    [Serializable] public sealed partial class PriceSearchScopeBranchDialEntry: DialEntryBase<PriceSearchScopeBranchDialEntry>
    {
        #region Properties

        private static IPropertyInfo<int> IDContactBranchProperty = RegisterProperty<int>(p => p.IDContactBranch);

        public int IDContactBranch { get { return ReadProperty(IDContactBranchProperty); } }

        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        public int IDContact { get { return ReadProperty(IDContactProperty); } }

        private static IPropertyInfo<int> ContactWeightProperty = RegisterProperty<int>(p => p.ContactWeight);

        public int ContactWeight { get { return ReadProperty(ContactWeightProperty); } }

        #endregion
    }
    public sealed partial class PriceSearchScopeBranchDialEntry
    {
        #region Factory methods

        internal static PriceSearchScopeBranchDialEntry New()
        {
            return new PriceSearchScopeBranchDialEntry();
        }

        /// <summary>
        /// Loads the three properties from the map and marks the entry old, since it comes from
        /// existing data.
        /// </summary>
        internal static PriceSearchScopeBranchDialEntry Get(DataMap map)
        {
            return new PriceSearchScopeBranchDialEntry(map);
        }

        private PriceSearchScopeBranchDialEntry()
        {

        }

        private PriceSearchScopeBranchDialEntry(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        #endregion
    }
}
