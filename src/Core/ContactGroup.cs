/*
 * Represents a contact group, which is a contact carrying only a name. New objects get the next
 * lower temporary IDContact and a default name from the resources. Fetching is available as a
 * blocking call, as an event callback, or as a Task. Update chooses an insert or update procedure
 * by IsNew and loads back the generated IDContact and the new Version.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Transport;
using VECTON.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    [RunLocal]
    public sealed class ContactGroup : Contact
    {
        public static ContactGroup New()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var contactGroup = new ContactGroup();
                contactGroup.Create();
                return contactGroup;
            }
            return DataPortal.Create<ContactGroup>();
        }

        /// <summary>
        /// This overload always goes through DataPortal.BeginFetch and reports the result through
        /// the callback, whatever the execution location.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactGroup>> callback, int idContact)
        {
            DataPortal.BeginFetch<ContactGroup>(new Criteria(idContact), callback);
        }

        public static ContactGroup Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }

        private static ContactGroup Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var contactGroup = new ContactGroup();
                contactGroup.Fetch(criteria);
                return contactGroup;
            }
            return DataPortal.Fetch<ContactGroup>(criteria);
        }

        public static Task<ContactGroup> GetAsync(int idContact)
        {
            return GetAsync(new Criteria(idContact));
        }

        /// <summary>
        /// On the server the direct fetch runs on a thread-pool task via Task.Run; elsewhere
        /// DataPortal.FetchAsync does the work.
        /// </summary>
        private static Task<ContactGroup> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return Task.Run(() =>
                {
                    var contactGroup = new ContactGroup();
                    contactGroup.Fetch(criteria);
                    return contactGroup;
                });
            }
            return DataPortal.FetchAsync<ContactGroup>(criteria);
        }

        private ContactGroup() { }

        private ContactGroup(SerializationInfo info, StreamingContext context) 
            : base(info,context) { }

        private void Create()
        {
            LoadProperty(IDContactProperty, --_lastNewIDContact);
            LoadProperty(IDObjectTypeProperty, (int)ObjectTypes.ContactGroup);
            LoadProperty(IDStateProperty, (int)ContactStates.Registered);
            // Unlike the invoice-address contact, Create here does not run CheckRules.
            LoadProperty(NameProperty, Resources.ContactGroup_NewName);
        }

        private void Fetch(Criteria criteria)
        {
            Fetch("pContactGroup_S", criteria);
            MarkOld();
        }

        public override void Update()
        {
            if (!IsDirty) return;

            var persister = ServiceProvider.GetService<IPersister>();

            var map = new DataMap
            {
                {IsNew ? (DataMapping)("IDContact", typeof(int)) : "IDContact", IsNew ? int.MinValue : IDContact},
                {"Name", Name},
                {"IDUser", ApplicationContext.User.Identity.IDUser},
                {("Version", typeof (int)), this.Version}
            };
            // Example: a group with IsNew true runs pContactGroup_I and then takes its new
            // IDContact from the map; otherwise pContactGroup_U runs and the ID is left unchanged.
            var storedProcName = IsNew ? "pContactGroup_I" : "pContactGroup_U";
            persister.Execute(storedProcName, map);
            if (IsNew)
            {
                LoadProperty(IDContactProperty, (int)map["IDContact"]);
            }
            // The Version returned by either procedure replaces the local one, so the next save
            // sends the current Version.
            LoadProperty(VersionProperty, (int)map["Version"]);

            MarkOld();
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// The save runs in a transaction scope; Complete is called only after Update returns
        /// without an exception.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }
    }
}
