/*
 * Provides a lookup list of e-mail server settings built on the dial base types.
 * EMailServerDial.Get loads the list for a code, either directly on the server or through the
 * client DataPortal. GetGetChildMethod supplies EMailServerEntry.Get as the factory that turns
 * each DataMap row into an entry. Entries expose the URL, the authentication fields and the SSL
 * flag read-only, and GetNewEntry adds a blank entry.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using AvalancheX;
using AvalancheX.Business;
using VECTON.Library;
using VELVITO.Library.Common;

namespace VELVITO.Library.Common
{
    #region EMailServerEntry

    [Serializable]
    public class EMailServerEntry : AvalancheX.Tools.DialEntryBase<EMailServerEntry>
    {
        #region Business Methods

        #region Property Definitions

        /// <summary>
        /// This property and those below have only getters; nothing in this class writes them.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> URLProperty =
            RegisterProperty<string>(p => p.URL);
        public string URL
        {
            get { return ReadProperty<string>(URLProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AuthTypeProperty =
            RegisterProperty<string>(p => p.AuthType);
        public string AuthType
        {
            get { return ReadProperty<string>(AuthTypeProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AuthParam1Property =
            RegisterProperty<string>(p => p.AuthParam1);
        public string AuthParam1
        {
            get { return ReadProperty<string>(AuthParam1Property); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AuthParam2Property =
            RegisterProperty<string>(p => p.AuthParam2);
        public string AuthParam2
        {
            get { return ReadProperty<string>(AuthParam2Property); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<bool> EnableSSLProperty =
            RegisterProperty<bool>(p => p.EnableSSL);
        public bool EnableSSL
        {
            get { return ReadProperty<bool>(EnableSSLProperty); }
        }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="EMailServerEntry"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="EMailServerEntry"/> object.</returns>
        internal static EMailServerEntry New()
        {
            // Creates an entry with no loaded values, as used by GetNewEntry.
            return new EMailServerEntry();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="EMailServerEntry"/> object from the given DataMap.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="EMailServerEntry"/> object.</returns>
        internal static EMailServerEntry Get(AvalancheX.Data.DataMap map)
        {
            return new EMailServerEntry(map);
        }

        #endregion

        #region Constructors

        private EMailServerEntry()
        {
            // prevent direct creation
        }

        /// <summary>
        /// Passes the row to DialEntryBase; this class adds no loading of its own.
        /// </summary>
        private EMailServerEntry(AvalancheX.Data.DataMap map)
            : base(map)
        {
            // prevent direct creation
        }

        private EMailServerEntry(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
    #endregion
    #region Parent/Child Collection EMailServerDial

    [Serializable]
    public sealed class EMailServerDial : AvalancheX.Tools.DialBase<EMailServerDial, EMailServerEntry>
    {
        #region Business Methods

        /// <summary>
        /// Adds a blank entry to this list and returns it as the IDialEntry interface type that the
        /// override signature requires.
        /// </summary>
        public override AvalancheX.Tools.IDialEntry GetNewEntry()
        {
            EMailServerEntry item = EMailServerEntry.New();
            Add(item);
            return item;
        }

        #endregion // Bussiness Methods

        #region Factory Methods

        /// <summary>
        /// Factory method. Loads a <see cref="EMailServerDial"/> collection object for the given code.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="EMailServerDial"/> collection object.</returns>
        public static EMailServerDial Get(string code)
        {
            // Same server check as the attachment collection: fetch in place on the server,
            // otherwise go through the DataPortal.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                EMailServerDial col = new EMailServerDial();
                col.Fetch(new Criteria(code));
                return col;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<EMailServerDial>(new Criteria(code));
            }
        }

        #endregion // Factory Methods
        #region Constructors

        private EMailServerDial()
        {
            // prevent direct creation
        }

        private EMailServerDial(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion // Constructors
        #region Template Methods

        /// <summary>
        /// EMailServerEntry.Get matches Func&lt;DataMap, EMailServerEntry&gt;, so it can serve as
        /// the factory for each row.
        /// </summary>
        protected override Func<AvalancheX.Data.DataMap, EMailServerEntry> GetGetChildMethod()
        {
            return EMailServerEntry.Get;
        }

        #endregion // Template Methods
    }

    #endregion
}
