using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Serialization;
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// ContactTextCollection (editable root list).<br/>
    /// This is a generated base class of <see cref="ContactTextCollection"/> business object.
    /// This class is
    /// <list type="bullet">
    /// <item>Serializable.</item>
    /// <item>Loggable (stores logging information in a database table).</item>
    /// </list>
    /// </summary>
    /// <remarks>
    /// The items of the collection are <see cref="ContactText"/> objects.
    /// </remarks>
    [Serializable]
    public sealed partial class ContactTextCollection : BusinessListBase<ContactTextCollection, ContactText>,
      AvalancheX.Business.ObjectLogging.ILogChange
    {
        #region Properties

        /// <summary>
        /// int.MinValue marks a collection whose contact ID has not been set yet; Fetch overwrites
        /// it from the criteria before any item is loaded.
        /// </summary>
        private int _idContact = int.MinValue;
        /// <summary>
        /// Gets or sets the ID Contact.
        /// </summary>
        /// <value>The ID Contact.</value>
        public int IDContact
        {
            get
            {
                return _idContact;
            }

            set
            {
                // Items are only touched when the ID really changes, so setting the same value
                // again leaves every item's state alone.
                if (!_idContact.Equals(value))
                {
                    _idContact = value;
                    // Every item is given the new ID so the texts of a new contact are saved under
                    // the ID assigned to that contact.
                    foreach (var item in this)
                    {
                        item.IDContact = _idContact;
                    }

                }
            }
        }

        /// <summary>
        /// Always Database, so changes to this list are logged to a database table rather than
        /// elsewhere.
        /// </summary>
        public AvalancheX.Business.ObjectLogging.LogType LogType
        {
            get
            {
                return AvalancheX.Business.ObjectLogging.LogType.Database;
            }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Loads a <see cref="ContactTextCollection"/> collection asynchronously.
        /// </summary>
        /// <param name="callback">The completion callback method.</param>
        public static void Get(EventHandler<DataPortalResult<ContactTextCollection>> callback, int idContact)
        {
            DataPortal.BeginFetch<ContactTextCollection>(new Criteria(idContact), callback);
        }

        /// <summary>
        /// Loads a <see cref="ContactTextCollection"/> collection.
        /// </summary>
        public static ContactTextCollection Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }

        /// <summary>
        /// On the client tier the fetch runs in-process; from any other location it goes through
        /// the data portal, which calls DataPortalFetch.
        /// </summary>
        private static ContactTextCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new ContactTextCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<ContactTextCollection>(criteria);
            }
        }
        /// <summary>
        /// Loads a <see cref="ContactTextCollection"/> collection asynchronously.
        /// </summary>
        public static Task<ContactTextCollection> GetAsync(int idContact)
        {
            return GetAsync(new Criteria(idContact));
        }

        /// <summary>
        /// Same routing as the synchronous Get; the client branch runs the fetch on a thread-pool
        /// task so the caller is not blocked.
        /// </summary>
        private static Task<ContactTextCollection> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
                return Task.Run(() =>
                {
                    var result = new ContactTextCollection();
                    result.Fetch(criteria);
                    return result;
                });
            else
                return DataPortal.FetchAsync<ContactTextCollection>(criteria);
        }

        #endregion

        #region Constructor

        private ContactTextCollection() { /* require use of factory method */ }
        private ContactTextCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { /* require use of factory method */ }

        #endregion

        #region State Handling

        /// <summary>
        /// Stores the current object state for serialization purposes.
        /// </summary>
        /// <param name="info">A <see cref="System.Runtime.Serialization.SerializationInfo"/> to save object state to.</param>
        protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnGetState(info);
            // The key "_idContact" must match the one read in OnSetState.
            info.AddValue("_idContact", _idContact);

        }

        /// <summary>
        /// Restores the current object state for serialization purposes.
        /// </summary>
        /// <param name="info">A <see cref="System.Runtime.Serialization.SerializationInfo"/> to restore object state from.</param>
        protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
        {
            var names = info.GetNameSet();
            base.OnSetState(info);
            // The key is checked first so state saved without the contact ID still restores,
            // keeping the int.MinValue default.
            if (names.Contains("_idContact"))
                _idContact = info.GetValue<int>("_idContact");

        }

        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            
            _idContact = criteria.IDContact;
            // A positive ID loads the stored texts; zero, negative or the unset default instead
            // builds one empty text per configured type, giving a new contact a full set to fill
            // in.
            if (_idContact > 0)
            {
                Fetch("pContactText_S", criteria, ContactText.Get, -1);
            }
            else
            {
                // Entries come in the order the dial "ContactTextTypeX" returns them, and each
                // supplies the type ID, name and icon of one text.
                foreach (DialEntry item in ToolSupport.GetDial("ContactTextTypeX"))
                {
                    Add(ContactText.Get(_idContact, item.ID, item.Name, item.Icon));
                }
            }
        }
        #endregion /Data Acces
        #region Update

        public void Update()
        {
            // Change notifications are batched so saving many items does not raise one collection
            // event per item.
            using (CollectionChangedBatch())
            {
                foreach (var item in this)
                {
                    item.Update();
                }
            }
        }
        #endregion /Update

        #region DataPortal Partial Methods

        /// <summary>
        /// Load a <see cref="ContactTextCollection"/> collection from the database.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }


        /// <summary>
        /// Save the ContactTextCollection collection to the database.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // All item updates share one transaction; if any throws, Complete is never reached and
            // nothing is committed.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();
                scope.Complete();
            }
        }


        #endregion
    }
}
