/*
 * Reads branch details of a contact as a read-only dial: ContactBranchInfoDial.Get fetches the
 * data for a code, and each fetched DataMap becomes a ContactBranchInfoEntry through the factory
 * that GetGetChildMethod returns. On the server the dial is created and filled in place; on any
 * other execution location the same criteria are sent through DataPortal.Fetch. The base
 * constructor copies entry values from the map, and the entries expose them only through getters,
 * so callers cannot change them.
 */
using System;
using AvalancheX;
using AvalancheX.Tools;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Pohled poskytuje základní informace o kontaktu - pobočce
    /// </summary>
    [Serializable]
    public class ContactBranchInfoEntry : DialEntryBase<ContactBranchInfoEntry>
    {
        #region Constructors
        #region Factory methods

        /// <summary>
        /// Vytvoření nového záznamu
        /// </summary>
        internal static ContactBranchInfoEntry New()
        {
            // Returns an entry with no values loaded; GetNewEntry uses it.
            return new ContactBranchInfoEntry();
        }

        /// <summary>
        /// Načtení exitujícího záznamu
        /// </summary>
        internal static ContactBranchInfoEntry Get(DataMap map)
        {
            return new ContactBranchInfoEntry(map);
        }



        #endregion

        #region Constructors

        private ContactBranchInfoEntry() { }

        /// <summary>
        /// The whole row goes to the base constructor, and since no property here has a setter,
        /// this is the only place where entry values are filled.
        /// </summary>
        private ContactBranchInfoEntry(DataMap map)
            : base(map)
        { }

        #endregion



        #region Serialization

        /// <summary>
        /// Protected serialization constructor; state is restored by the base class.
        /// </summary>
        protected ContactBranchInfoEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #endregion

        #region Business methods

        #region Properties
        /// <summary>
        /// Each property is registered once per type and offers only a getter, so the values stay
        /// as they were loaded from the row.
        /// </summary>
        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone);
        public string Phone
        {
            get { return ReadProperty(PhoneProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email);
        public string Email
        {
            get { return ReadProperty(EmailProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ManagerNameProperty = RegisterProperty<string>(p => p.ManagerName);
        public string ManagerName
        {
            get { return ReadProperty(ManagerNameProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ManagerMobilProperty = RegisterProperty<string>(p => p.ManagerMobil);
        public string ManagerMobil
        {
            get { return ReadProperty(ManagerMobilProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> UniqIDProperty = RegisterProperty<string>(p => p.UniqID);
        public string UniqID
        {
            get { return ReadProperty(UniqIDProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> RegionalLeaderEmailProperty = RegisterProperty<string>(p => p.RegionalLeaderEmail);
        public string RegionalLeaderEmail
        {
            get { return ReadProperty(RegionalLeaderEmailProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> DisplayManDeviceCodeProperty = RegisterProperty<string>(p => p.DisplayManDeviceCode);
        public string DisplayManDeviceCode
        {
            get { return ReadProperty(DisplayManDeviceCodeProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> SAPCodeProperty = RegisterProperty<string>(p => p.SAPCode);
        public string SAPCode
        {
            get { return ReadProperty(SAPCodeProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> VATDateChangeMinDayProperty = RegisterProperty<int>(p => p.VATDateChangeMinDay);
        public int VATDateChangeMinDay
        {
            get { return ReadProperty(VATDateChangeMinDayProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<bool> InvoiceStornoMinDayAllowProperty = RegisterProperty<bool>(p => p.InvoiceStornoMinDayAllow);
        public bool InvoiceStornoMinDayAllow
        {
            get { return ReadProperty(InvoiceStornoMinDayAllowProperty); }
        }

        static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> ObjectPrintQueueHostNameProperty = RegisterProperty<string>(p => p.ObjectPrintQueueHostName);
        public string ObjectPrintQueueHostName
        {
            get { return ReadProperty(ObjectPrintQueueHostNameProperty); }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Dial pohledu ContactBranchInfoEntry
    /// </summary>
    [Serializable]
    public class ContactBranchInfoDial : DialBase<ContactBranchInfoDial, ContactBranchInfoEntry>
    {
        #region Overrides

        /// <summary>
        /// Creates an entry without data and adds it to this dial before returning it, so the
        /// caller receives an item that is already part of the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var entry = ContactBranchInfoEntry.New();
            Add(entry);
            return entry;
        }

        public static ContactBranchInfoDial Get(string code)
        {
            // Running on the server, the dial fills itself directly instead of going through the
            // data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var newObject = new ContactBranchInfoDial();
                newObject.Fetch(new Criteria(code));
                return newObject;
            }
            return DataPortal.Fetch<ContactBranchInfoDial>(new Criteria(code));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected, so outside code obtains a dial through Get.
        /// </summary>
        protected ContactBranchInfoDial() { }

        #endregion

        #region Serialization

        protected ContactBranchInfoDial(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        #endregion
        #region Overrides

        /// <summary>
        /// Tells the base class which factory turns each fetched DataMap into an entry;
        /// ContactBranchInfoEntry.Get passes the row to the base constructor.
        /// </summary>
        protected override Func<DataMap, ContactBranchInfoEntry> GetGetChildMethod()
        {
            return ContactBranchInfoEntry.Get;
        }

        #endregion
    }
}
