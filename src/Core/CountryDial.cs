/*
 * Defines a country list and its entries, where each entry exposes a name, an EU flag, currency
 * and language IDs and a phone prefix. The entry registers its property descriptors once in its
 * static constructor, and the class itself only reads them through getters. Its values arrive
 * through the DataMap and serialization constructors, which pass their input to the base class.
 * CountryDial.Get and GetAsync load the list for a code: on the server they create the list and
 * call Fetch directly, and elsewhere they send the same Criteria through DataPortal.
 * GetGetChildMethod gives the base class the factory that turns one DataMap into one entry.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class CountryDialEntry : DialEntryBase<CountryDialEntry>
    {
        /// <summary>
        /// Descriptors shared by all entries. The static constructor assigns them, and the runtime
        /// runs it before the type is first used, so the getters never see them unset.
        /// </summary>
        private static IPropertyInfo<string> NameUNIProperty;
        private static IPropertyInfo<bool> EUProperty;
        private static IPropertyInfo<int> IDCurrencyProperty;
        private static IPropertyInfo<int> IDLanguageProperty;
        private static IPropertyInfo<string> PhonePrefixProperty;

        public string NameUNI
        {
            get { return ReadProperty<string>(NameUNIProperty); }
        }
        
        public bool EU
        {
            get { return ReadProperty<bool>(EUProperty); }
        }

        public int IDCurrency 
        {
            get { return ReadProperty<int>(IDCurrencyProperty); }
        }

        public int IDLanguage
        {
            get { return ReadProperty<int>(IDLanguageProperty); }
        }

        public string PhonePrefix 
        {
            get { return ReadProperty<string>(PhonePrefixProperty); }
        }

        #region Factory Methods

        /// <summary>
        /// Creates an entry without a DataMap. GetNewEntry on the list calls it and then adds the
        /// result to the collection.
        /// </summary>
        internal static CountryDialEntry New()
        {
            return new CountryDialEntry();
        }

        /// <summary>
        /// Builds an entry from one fetched DataMap. GetGetChildMethod exposes this method to the
        /// list as its per-row factory.
        /// </summary>
        internal static CountryDialEntry Get(DataMap map)
        {
            return new CountryDialEntry(map);
        }

        #endregion

        /// <summary>
        /// Registers each property with a lambda that names its getter, which binds the descriptor
        /// to that property.
        /// </summary>
        static CountryDialEntry()
        {
            NameUNIProperty = RegisterProperty<string>(p => p.NameUNI);
            EUProperty = RegisterProperty<bool>(p => p.EU);
            IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
            IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
            PhonePrefixProperty = RegisterProperty<string>(p => p.PhonePrefix);
        }

        #region Constructor

        private CountryDialEntry()
        {

        }

        private CountryDialEntry(DataMap map) : base(map)
        {
        }

        private CountryDialEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }

        #endregion
    }

    [Serializable]
    public sealed class CountryDial : DialBase<CountryDial, CountryDialEntry>
    {
        /// <summary>
        /// Creates an entry, adds it to this list and returns it, so the caller gets an entry that
        /// already belongs to the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var entry = CountryDialEntry.New();
            Add(entry);

            return entry;
        }

        protected override Func<DataMap, CountryDialEntry> GetGetChildMethod()
        {
            return CountryDialEntry.Get;
        }

        /// <summary>
        /// Loads the list for the given code. When ExecutionLocation is Server, it creates the list
        /// and fetches in-process instead of going through DataPortal. Any other location calls
        /// DataPortal.Fetch with an equal Criteria.
        /// </summary>
        public static CountryDial Get(string code)
        { 
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new CountryDial();
                dial.Fetch(new Criteria(code));

                return dial;
            }
            else
                return DataPortal.Fetch<CountryDial>(new Criteria(code));
        }

        /// <summary>
        /// Async counterpart of Get. On the server the in-process fetch runs inside Task.Run, and
        /// elsewhere the task comes from DataPortal.FetchAsync.
        /// </summary>
        public static System.Threading.Tasks.Task<CountryDial> GetAsync(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var dial = new CountryDial();
                    dial.Fetch(new Criteria(code));

                    return dial;
                });
            }
            else
                return DataPortal.FetchAsync<CountryDial>(new Criteria(code));
        }

        #region Constructor

        private CountryDial()
        {

        }

        private CountryDial(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }

        #endregion
    }
}
