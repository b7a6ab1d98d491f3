/*
 * Represents one entry of ProjectDial through nine getter-only properties registered in the static
 * constructor. Since the class has no setters, values reach an entry only through the base
 * constructors that take a DataMap or serialization info. New yields an entry with nothing loaded.
 * ProjectDial hands out Get as the factory that turns a row map into an entry, and calls New when
 * a caller asks for a new entry.
 */
using System;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using AvalancheX.Tools;

namespace VELVITO.Library.Common
{
    [Serializable]
    public class ProjectEntry : DialEntryBase<ProjectEntry>
    {
        #region IDClient

        /// <summary>
        /// IDClient property metadata.
        /// </summary>
        static IPropertyInfo<int> IDClientProperty;

        /// <summary>
        /// Gets IDClient value.
        /// </summary>
        public int IDClient { get { return ReadProperty(IDClientProperty); } }

        #endregion
        #region ClientIDCountry

        /// <summary>
        /// ClientIDCountry property metadata.
        /// </summary>
        static IPropertyInfo<int> ClientIDCountryProperty;

        /// <summary>
        /// Gets ClientIDCountry value.
        /// </summary>
        public int ClientIDCountry { get { return ReadProperty(ClientIDCountryProperty); } }

        #endregion
        #region IDHashAlgo

        /// <summary>
        /// IDHashAlgo property metadata.
        /// </summary>
        static IPropertyInfo<int> IDHashAlgoProperty;

        /// <summary>
        /// Gets IDHashAlgo value.
        /// </summary>
        public int IDHashAlgo { get { return ReadProperty(IDHashAlgoProperty); } }

        #endregion
        #region PasswordHash

        /// <summary>
        /// PasswordHash property metadata.
        /// </summary>
        static IPropertyInfo<bool> PasswordHashProperty;

        /// <summary>
        /// Gets PasswordHash value.
        /// </summary>
        public bool PasswordHash { get { return ReadProperty(PasswordHashProperty); } }

        #endregion
        #region IsActive

        /// <summary>
        /// IsActive property metadata.
        /// </summary>
        static IPropertyInfo<bool> IsActiveProperty;

        /// <summary>
        /// Gets IsActive value.
        /// </summary>
        public bool IsActive { get { return ReadProperty(IsActiveProperty); } }

        #endregion
        #region IDOwner

        /// <summary>
        /// IDOwner property metadata.
        /// </summary>
        static IPropertyInfo<int> IDOwnerProperty;

        /// <summary>
        /// Gets IDOwner value.
        /// </summary>
        public int IDOwner { get { return ReadProperty(IDOwnerProperty); } }

        #endregion
        #region WebShopPasswordResetURL

        /// <summary>
        /// WebShopPasswordResetURL property metadata.
        /// </summary>
        static IPropertyInfo<string> WebShopPasswordResetURLProperty;

        /// <summary>
        /// Gets WebShopPasswordResetURL value.
        /// </summary>
        public string WebShopPasswordResetURL { get { return ReadProperty(WebShopPasswordResetURLProperty); } }

        #endregion
        #region WebShopPasswordSetupURL

        /// <summary>
        /// WebShopPasswordSetupURL property metadata.
        /// </summary>
        static IPropertyInfo<string> WebShopPasswordSetupURLProperty;

        /// <summary>
        /// Gets WebShopPasswordSetupURL value.
        /// </summary>
        public string WebShopPasswordSetupURL { get { return ReadProperty(WebShopPasswordSetupURLProperty); } }

        #endregion
        #region EMailServerID

        /// <summary>
        /// EMailServerID property metadata.
        /// </summary>
        static IPropertyInfo<int> EMailServerIDProperty;

        /// <summary>
        /// Gets EMailServerID value.
        /// </summary>
        public int EMailServerID { get { return ReadProperty(EMailServerIDProperty); } }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Internal, so blank entries come only from code in this assembly, such as
        /// ProjectDial.GetNewEntry; every getter then returns what the field manager holds for an
        /// unloaded property.
        /// </summary>
        internal static ProjectEntry New()
        {
            return new ProjectEntry();
        }

        /// <summary>
        /// Wraps a row map in a new entry. The map goes straight to the base constructor, which is
        /// the only path in this class by which row values enter.
        /// </summary>
        internal static ProjectEntry Get(DataMap map)
        {
            return new ProjectEntry(map);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the type is first used, so all nine property fields are set before any
        /// getter reads them.
        /// </summary>
        static ProjectEntry()
        {
            IDClientProperty = RegisterProperty<int>(p => p.IDClient);
            ClientIDCountryProperty = RegisterProperty<int>(p => p.ClientIDCountry);
            IDHashAlgoProperty = RegisterProperty<int>(p => p.IDHashAlgo);
            // The generic argument must match the field's IPropertyInfo<T>; here PasswordHash is
            // bool, so registering it as another type would not compile.
            PasswordHashProperty = RegisterProperty<bool>(p => p.PasswordHash);
            IsActiveProperty = RegisterProperty<bool>(p => p.IsActive);
            IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            // The two URL properties are registered as strings; every other property here is int
            // or bool.
            WebShopPasswordResetURLProperty = RegisterProperty<string>(p => p.WebShopPasswordResetURL);
            WebShopPasswordSetupURLProperty = RegisterProperty<string>(p => p.WebShopPasswordSetupURL);
            EMailServerIDProperty = RegisterProperty<int>(p => p.EMailServerID);
        }

        /// <summary>
        /// Used only by New; it leaves every property unloaded.
        /// </summary>
        private ProjectEntry()
        { }

        /// <summary>
        /// Row-map constructor used by Get; the base class receives the map.
        /// </summary>
        private ProjectEntry(DataMap map)
            : base(map)
        {
        }

        /// <summary>
        /// Deserialization constructor that passes its arguments to the base class.
        /// </summary>
        private ProjectEntry(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
