using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Properties;
using AvalancheX.Security;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Kolekce bankovních spojení kontaktu
    /// </summary>
    [Serializable, RunLocal]
    public sealed class ContactBankAccountCollection : BusinessListBase<ContactBankAccountCollection, ContactBankAccount>
    {
        #region Constructors

        /// <summary>
        /// The value stays Int32.MinValue until Create, Fetch or deserialization sets it. AddNew
        /// called before then passes that value to the new item.
        /// </summary>
        private int _idContact = Int32.MinValue;

		#region Factory Methods

        /// <summary>
        /// Přidá záznam do kolekce
        /// </summary>
        public ContactBankAccount AddNew()
        {
            // Each new item takes the contact ID the collection holds at this moment.
            var item = ContactBankAccount.New(_idContact);
            Add(item);
            return item;
        }

        /// <summary>
		/// Vytváří a vrací nový objekt ContactBankAccountCollection.
		/// </summary>
		/// <remarks>
		/// Návratová hodnota si udržuje kompletní informaci o objektu.
        /// Je třeba zajistit, aby klient nemohl objekt změnit v nekonzistentní stav!!!
		/// </remarks>
		/// <returns>
		/// Nový objekt.
		/// </returns>
        public static ContactBankAccountCollection New(int idContact)
		{
            // This creates an empty collection bound to a contact and reads no rows.
            return New(new Criteria(idContact));
		}

		/// <summary>
		/// Vytvoří nový objekt kolekce <see cref="ContactBankAccountCollection" />.
		/// </summary>
        private static ContactBankAccountCollection New(Criteria criteria)
		{
			// On the server the collection is built directly. Elsewhere the work goes through
			// DataPortal, which runs DataPortalCreate.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
                var newObject = new ContactBankAccountCollection();
                newObject.Create(criteria);
                return newObject;
			}
			return DataPortal.Create<ContactBankAccountCollection>(criteria);
		}

		/// <summary>
		/// Asynchronně načte existující objekty <see cref="ContactBankAccountCollection" />.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<ContactBankAccountCollection>> callback, Int32 idContact)
		{
            // The callback receives the result or the error once the fetch finishes.
            DataPortal.BeginFetch<ContactBankAccountCollection>(new Criteria(idContact), callback);
		}

		/// <summary>
		/// Synchronně načte existující objekty <see cref="ContactBankAccountCollection" />.
		/// </summary>
		public static ContactBankAccountCollection Get(int idContact)
		{
			return Get(new Criteria(idContact));
		}
		
		/// <summary>
		/// Načte existující objekty <see cref="ContactBankAccountCollection" />.
		/// </summary>
		private static ContactBankAccountCollection Get(Criteria criteria)
		{
			// On the server the rows are read directly. Elsewhere DataPortal runs DataPortalFetch.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var newObject = new ContactBankAccountCollection();
				newObject.Fetch(criteria);
				return newObject;
			}
			return DataPortal.Fetch<ContactBankAccountCollection>(criteria);
		}

		#region Constructors

		private ContactBankAccountCollection() { }

		private ContactBankAccountCollection(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		#endregion
		#endregion

        #region Serialization
		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
            // _idContact is a plain field, not a registered property, so it must be written out by
            // hand to survive serialization.
            info.AddValue("_idContact", _idContact);
		}

		protected override void OnSetState(SerializationInfo info)
		{
			// The name set is read first so that state without "_idContact" still loads. In that
			// case the field keeps Int32.MinValue.
			var names = info.GetNameSet();
			base.OnSetState(info);
            if (names.Contains("_idContact"))
			{
                _idContact = info.GetValue<int>("_idContact");
			}
		}

		#endregion
        #endregion
        #region Business Methods

        /// <summary>
        /// ID kontaktu
        /// </summary>
        public int IDContact
        {
            get { return _idContact; }
            internal set
            {
                // The new ID is pushed into the items only when it actually changes, so setting
                // the same value marks nothing dirty.
                if (!_idContact.Equals(value))
                {
                    _idContact = value;
                    foreach (var contactBankAccount in this)
                    {
                        // Existing items are kept in step with the collection's ID. Each
                        // assignment marks that item dirty.
                        contactBankAccount.IDContact = _idContact;
                    }
                }
            }
        }

		#endregion

        #region Data Access

		/// <summary>
		/// Uchovává kritéria pro načtení/vytvoření nového objektu
		/// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact); 
            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            public Criteria(int idContact)
            {
                IDContact = idContact;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// Inicializuje Kolekci data pro nový objekt
        /// </summary>
        /// <param name="criteria">Kritérium</param>
		private void Create(Criteria criteria)
		{
            // The contact ID is stored so that later AddNew calls use it.
            _idContact = criteria.IDContact;
		}

        /// <summary>
        /// Zkopíruje do kolekce data z datoveho objektu
        /// </summary>
        /// <param name="criteria">Kriteria pokrytu dat</param>
		private void Fetch(Criteria criteria)
		{
            // The ID is stored before the fetch, so items added after loading use the same
            // contact.
            _idContact = criteria.IDContact;
            // Each row from pContactBankAccount_S becomes an item through ContactBankAccount.Get,
            // which marks it as already stored.
            Fetch("pContactBankAccount_S", criteria, ContactBankAccount.Get);
		}

		protected override void DataPortalCreate(object criteria)
		{
			Create((Criteria)criteria);
		}

		protected override void DataPortalFetch(object criteria)
		{
            Fetch((Criteria)criteria);
		}

        #endregion
        #region Pervasive

        /// <summary>
        /// Uloží objekt do trvalého uložiště.
        /// </summary>
        internal void Update()
        {
            // Change notifications are batched for the whole save.
            using (CollectionChangedBatch())
            {
                // Deletes run before inserts and updates, so removed rows are gone before the
                // remaining items are written.
                foreach (var item in DeletedList)
                    item.DeleteSelf();
                // The deleted list is cleared after the deletes, so a second save does not try to
                // delete the same rows again.
                DeletedList.Clear();

                foreach (var item in this)
                    item.Update();
            }
        }

        /// <summary>
        /// Uloží objekt do trvalého uložiště.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // Deletes and updates share one transaction. Without Complete, leaving the using block
            // discards them all.
            using (var tr = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                tr.Complete();
            }
        }

        #endregion
    }
}
