/*
 * Defines a currency list and its entries, where each entry exposes SG and IDState, and it follows
 * the same pattern as the country list. Both entry properties are registered with Insert(false)
 * and Update(false) metadata, and the class offers only getters for them. CurrencyDial.Get and
 * GetAsync load the list for a code, fetching in-process on the server and through DataPortal
 * elsewhere. GetNewEntry creates an entry and adds it to the list before returning it.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using BRATEREX.Library.Core;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    public class CurrencyDialEntry : DialEntryBase<CurrencyDialEntry>
    {
        private static IPropertyInfo<string> SGProperty;
        private static IPropertyInfo<int> IDStateProperty;

        public string SG
        {
            get { return ReadProperty<string>(SGProperty); }
        }

        public int IDState
        {
            get { return ReadProperty<int>(IDStateProperty); }
        }

        #region Factory Methods

        /// <summary>
        /// Creates an entry with no data. GetNewEntry adds the result to the list right after
        /// calling this.
        /// </summary>
        internal static CurrencyDialEntry New()
        {
            return new CurrencyDialEntry();
        }

        /// <summary>
        /// Builds an entry from one DataMap. GetGetChildMethod hands this method to the list as its
        /// per-row factory.
        /// </summary>
        internal static CurrencyDialEntry Get(DataMap map)
        {
            return new CurrencyDialEntry(map);
        }

        #endregion

        #region Constructor

        private CurrencyDialEntry()
        {

        }

        #endregion

        /// <summary>
        /// Registers both properties once per type, each with Insert(false) and Update(false)
        /// metadata. The country entry registers its properties without any such metadata.
        /// </summary>
        static CurrencyDialEntry()
        {
            SGProperty = RegisterProperty<string>(p => p.SG,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));
            IDStateProperty = RegisterProperty<int>(p => p.IDState,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));
        }

        private CurrencyDialEntry(DataMap map) : base(map)
        {
        }

        private CurrencyDialEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }

    [Serializable]
    public class CurrencyDial : DialBase<CurrencyDial, CurrencyDialEntry>
    {
        /// <summary>
        /// Creates an entry, adds it to this list and returns it, so edits go to an entry the list
        /// already holds.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var entry = CurrencyDialEntry.New();
            Add(entry);

            return entry;
        }

        /// <summary>
        /// Gives the base class CurrencyDialEntry.Get as the factory that turns a DataMap into an
        /// entry.
        /// </summary>
        protected override Func<DataMap, CurrencyDialEntry> GetGetChildMethod()
        {
            return CurrencyDialEntry.Get;
        }

        /// <summary>
        /// Loads the currency list for a code. It calls Fetch directly when ExecutionLocation is
        /// Server and DataPortal.Fetch otherwise, and both paths build a new Criteria from the
        /// code.
        /// </summary>
        public static CurrencyDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new CurrencyDial();
                dial.Fetch(new Criteria(code));

                return dial;
            }
            else
                return DataPortal.Fetch<CurrencyDial>(new Criteria(code));
        }

        /// <summary>
        /// Async form of Get. The server path wraps the in-process fetch in Task.Run, and other
        /// locations return the task from DataPortal.FetchAsync.
        /// </summary>
        public static System.Threading.Tasks.Task<CurrencyDial> GetAsync(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var dial = new CurrencyDial();
                    dial.Fetch(new Criteria(code));

                    return dial;
                });
            }
            else
                return DataPortal.FetchAsync<CurrencyDial>(new Criteria(code));
        }

        #region Constructor

        /// <summary>
        /// Private, so code outside the class gets lists through Get or GetAsync.
        /// </summary>
        private CurrencyDial()
        {

        }

        private CurrencyDial(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }

        #endregion
    }
}
