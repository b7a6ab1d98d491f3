/*
 * Builds dial lists of contact locations for a user to pick from. GetLocationsForStore and
 * GetLocationsForStoreTable filter the locations already held in this dial by store, usage-flag
 * bits and code prefix. They copy the matches, in Sort order, into a new dial, with an optional
 * empty entry first. GetLocationsForItem builds a dial from caller-supplied tuples instead. Get
 * loads a full dial, either directly on the server or through the data portal, and the base class
 * turns each data row into an entry through the delegate from GetGetChildMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using AvalancheX.Tools;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// The base implementation of a Dial, which represents a dial list used for the user to 
    /// choose a value from
    /// </summary>
    [Serializable]
    public class ContactLocationDial : DialBase<ContactLocationDial, ContactLocationEntry>
    {
        /// <summary>
        /// Returns a new dial whose only entry is the empty entry for the given store; the entries
        /// held by this instance are not consulted.
        /// </summary>
        public ContactLocationDial GetEmpty(int idStore, int usageFlag = 0)
        {
            var retVal = new ContactLocationDial();

            retVal.Add(ContactLocationEntry.New(idStore, usageFlag));

            return retVal;
        }
        /// <summary>
        /// Wraps a single entry, built from the given values, in a new dial.
        /// </summary>
        public ContactLocationDial GetOne(int idStore, int id, string code, string name, int sort, int usageFlag)
        {
            var retVal = new ContactLocationDial();

            retVal.Add(ContactLocationEntry.Get(idStore, id, code, name, sort, usageFlag));

            return retVal;
        }

        public ContactLocationDial GetLocationsForStore(int idStore, int usageFlag = 0, bool addEmpty = true, string codeFilter = null)
        {
            ContactLocationDial retVal = null;
            retVal = new ContactLocationDial();

            using (CollectionChangedBatch(false))
            {
                if (addEmpty)
                    retVal.Add(ContactLocationEntry.New(idStore, usageFlag));

                foreach (var location in this.Where(p => {

                    if (p.IDStoreList.Contains(idStore))
                    {
                        // A usageFlag of 0 accepts every location; otherwise every requested bit
                        // must be set, so requesting 6 matches a location flagged 7 but not one
                        // flagged 2.
                        if (usageFlag == 0 || (p.UsageFlag & usageFlag)==usageFlag)
                        {
                            // A null or empty filter accepts any code; otherwise the code must
                            // start with the filter.
                            return String.IsNullOrEmpty(codeFilter) || p.Code.StartsWith(codeFilter);
                        }
                    }
                    return false;
                }).OrderBy(p=>p.Sort))
                    retVal.Add(location);
            }

            return retVal;
        }
        /// <param name="idStoreTable">store IDs; the first one is used for the empty entry</param>
        public ContactLocationDial GetLocationsForStoreTable(int[] idStoreTable, int usageFlag = 0, bool addEmpty = true, string codeFilter = null)
        {
            ContactLocationDial retVal = null;
            retVal = new ContactLocationDial();

            using (CollectionChangedBatch(false))
            {
                // The empty entry is added only when the table is non-empty, and it takes the
                // first store ID.
                if (addEmpty)
                    if (idStoreTable.Length > 0)
                        retVal.Add(ContactLocationEntry.New(idStoreTable[0],usageFlag));

                foreach (var location in this.Where(p => {

                    // A location matches when any of its stores appears anywhere in the table.
                    if (p.IDStoreList.Any(l=>idStoreTable.Contains(l)))
                    {
                        if (usageFlag == 0 || (p.UsageFlag & usageFlag) == usageFlag)
                        {
                            return String.IsNullOrEmpty(codeFilter) || p.Code.StartsWith(codeFilter);
                        }
                    }
                    return false;
                }).OrderBy(p => p.Sort))
                    retVal.Add(location);
            }

            return retVal;
        }

        public ContactLocationDial GetLocationsForItem(int idStore, IEnumerable<Tuple<int, string, string, int, int>> idCodeList, int usageFlag = 0, bool addEmpty = true,int usageFlagPriority = 0)
        {
            ContactLocationDial retVal = new ContactLocationDial();

            using (CollectionChangedBatch(false))
            {
                if (addEmpty)
                    retVal.Add(ContactLocationEntry.New(idStore, usageFlag));

                // The later OrderByDescending becomes the primary key, and the stable sort keeps
                // Item4 order among ties. With usageFlagPriority 4, a tuple flagged 5 (masked
                // value 4) comes before one flagged 1 (masked value 0), whatever their Item4
                // values.
                foreach (var location in idCodeList.OrderBy(p => p.Item4).OrderByDescending(p=>p.Item5 & usageFlagPriority))
                {
                    // This is the same all-bits usage rule as in GetLocationsForStore, applied to
                    // Item5.
                    if (usageFlag == 0 || (location.Item5 & usageFlag) == usageFlag)
                        retVal.Add(ContactLocationEntry.Get(idStore, location.Item1, location.Item2, location.Item3, location.Item4, location.Item5));
                }
            }
            return retVal;
        }

        public override IDialEntry GetNewEntry()
        {
            // The new entry is added to this dial itself and returned so the caller can fill it
            // in.
            var r = ContactLocationEntry.New(Int32.MinValue, 0);
            this.Add(r);
            return r;
        }

        /// <summary>
        /// Factory method. Loads a <see cref="ContactLocationDial" /> object, based on given parameters.
        /// </summary>
        /// <param name="code">The code passed to the fetch criteria.</param>
        /// <returns>A reference to the fetched <see cref="ContactLocationDial" /> object.</returns>
        public static ContactLocationDial Get(string code)
        {
            // On the server the fetch runs in place; elsewhere DataPortal.Fetch carries out the
            // same criteria-based fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var retVal = new ContactLocationDial();
                retVal.Fetch(new Criteria(code));
                return retVal;
            }
            else
                return DataPortal.Fetch<ContactLocationDial>(new Criteria(code));

        }

        #region  Serilalization Constructors

        protected ContactLocationDial() { }

        /// <summary>
        /// Returns an instance initialized from serialized data
        /// </summary>
        /// <param name="info">The serialization data</param>
        /// <param name="context">The pipeline context</param>
        protected ContactLocationDial(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        protected override Func<DataMap, ContactLocationEntry> GetGetChildMethod()
        {
            // The base class calls this delegate to build each child entry from a DataMap row
            // while fetching.
            return ContactLocationEntry.Get;
        }
    }
}
