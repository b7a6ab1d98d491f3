/*
 * Holds the ContactVATNumCountry items of one contact and keeps their IDContact in step with its
 * own. Fetch loads the rows through the same stored procedure the item uses and builds each one
 * with ContactVATNumCountry.Get(DataMap). Update saves the items one by one inside a single
 * CollectionChangedBatch. _idContact is a plain field, not a registered property, so OnGetState
 * and OnSetState carry it across serialization explicitly.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// ContactVATNumCountryCollection (editable child list).<br/>
	/// </summary>
	/// <remarks>
	/// This class contains <see cref="ContactVATNumCountry"/> items.<br/>
    /// </remarks>
	[Serializable]
	[RunLocal(DataPortalOperation.Create)]
	public sealed class ContactVATNumCountryCollection : BusinessListBase<ContactVATNumCountryCollection, ContactVATNumCountry>
    {
		#region Business Properties

        /// <summary>
        /// Stays at int.MinValue, the "no contact" marker, until Fetch or the IDContact setter
        /// assigns it.
        /// </summary>
        private int _idContact = int.MinValue;
        public int IDContact
        {
            get
            {
                return _idContact;
            }
            internal set
            {
                // A real change is pushed to every item already in the list; assigning the same
                // value does nothing.
                if (_idContact != value)
                {
                    _idContact = value;
                    foreach (var item in this)
                    {
                        item.IDContact = _idContact;
                    }
                }
            }
        }

        #endregion

        #region Inherited Method

        /// <summary>
        /// Going through the item's New factory means the item gets LoadDefault values and Mode
        /// None before joining the list.
        /// </summary>
        public ContactVATNumCountry AddNew()
        {
            // The new item has no country yet and belongs to the collection's contact.
            var item = ContactVATNumCountry.New(int.MinValue);
            item.IDContact = _idContact;
            Add(item);
            return item;
        }

        #endregion

		#region Factory Methods

		public static ContactVATNumCountryCollection New()
        {
            // On the server the empty list is built directly; elsewhere DataPortal.Create runs and
            // reaches DataPortalCreate.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var instance = new ContactVATNumCountryCollection();
                instance.Create();
                return instance;
            }
            else
            {
                return DataPortal.Create<ContactVATNumCountryCollection>();
            }
        }

        /// <summary>
        /// Asynchronous variant: the fetched collection or error is delivered to callback through
        /// BeginFetch.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactVATNumCountryCollection>> callback, int idContact)
        {
            DataPortal.BeginFetch<ContactVATNumCountryCollection>(new ContactVATNumCountryCollection.Criteria(idContact), callback);
        }

        public static ContactVATNumCountryCollection Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }
        private static ContactVATNumCountryCollection Get(Criteria criteria)
        {
            // Same server/client split as New, ending in Fetch(Criteria) either way.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var instance = new ContactVATNumCountryCollection();
                instance.Fetch(criteria);
                return instance;
            }
            else
            {
                return DataPortal.Fetch<ContactVATNumCountryCollection>(criteria);
            }
        }

        #endregion

        #region Constructor

        private ContactVATNumCountryCollection() { /* require use of factory methods */ }
        private ContactVATNumCountryCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Serialization Hooks

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // Stored under the field's name so that OnSetState can find it again.
            info.AddValue(nameof(_idContact), _idContact);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // The name is checked first, so state without the field leaves _idContact at
            // int.MinValue instead of failing.
            if (info.GetNameSet().Contains(nameof(_idContact)))
                _idContact = info.GetValue<int>(nameof(_idContact));
        }

        #endregion

        #region Data Access

		[Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            public Criteria(int idContact) : base()
            {
                IDContact = idContact;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }

            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }
        }

        private void Create()
        {
        }
        private void Fetch(Criteria criteria)
        {
            // Set before the rows load, so the collection knows its contact even when no rows come
            // back.
            _idContact = criteria.IDContact;
            Fetch("pContactVATNumCountry_S", criteria, ContactVATNumCountry.Get);
        }

		internal void Update()
        {
            // Item saves run inside one batch; each item's own Update returns early when it is not
            // dirty.
            using (CollectionChangedBatch())
            {
                foreach(var item in this)
                    item.Update();
            }
        }

		#endregion

        #region DataPortal hooks

        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // The whole list is saved in one transaction scope; if any item's Update throws,
            // Complete is never reached.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        #endregion
	}
}
