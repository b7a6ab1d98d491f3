/*
 * Loads and saves the text entries of one contact. Get wraps the contact id in a Criteria; on the
 * client it fetches in-process, otherwise it goes through DataPortal, whose DataPortalFetch
 * reaches the same Fetch. Fetch keeps the id, adds IDOwner from the current user, runs
 * "pPartnerText_S" and turns each row into an item through PartnerText.Get. Setting IDContact
 * pushes the id into every item so they are written against the right contact. Saving runs Update
 * over all items, and DataPortalUpdate wraps that in a transaction scope.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Detailed texts collection.
    /// </summary>
    /// <inheritdoc cref="BusinessListBase{T,T}" />
    /// <summary>
    /// Initializes a new <see cref="T:VELVITO.Library.Contact.PartnerTextCollection" /> instance.
    /// </summary>
    [Serializable]
    public sealed partial class PartnerTextCollection : BusinessListBase<PartnerTextCollection, PartnerText>
    {
        /// <summary>
        /// Stays int.MinValue until Fetch or the IDContact setter assigns a real id.
        /// </summary>
        private int _idContact = int.MinValue;

        /// <summary>
        /// Contains the value of the property that relates to the object collection being attached to.
        /// </summary>
        /// <value>The id contact.</value>
        public int IDContact
        {
            get => _idContact;
            set
            {
                // Assigning the id the list already holds skips the loop, so the items are left
                // untouched.
                if (!_idContact.Equals(value))
                {
                    _idContact = value;

                    foreach (var item in this)
                    {
                        // Uses the internal setter of PartnerText, which calls LoadProperty rather
                        // than SetProperty.
                        item.IDContact = _idContact;
                    }
                }
            }
        }

        #region Factory Methods

        /// <summary>
        /// Loads a PartnerTextCollection collection.
        /// </summary>
        public static PartnerTextCollection Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }

        private static PartnerTextCollection Get(Criteria criteria)
        {
            // On the client the fetch runs in this process without a portal round trip.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var list = new PartnerTextCollection();
                list.Fetch(criteria);
                return list;
            }

            // Elsewhere the portal creates the list and calls DataPortalFetch, which casts the
            // criteria back and calls Fetch.
            return DataPortal.Fetch<PartnerTextCollection>(criteria);
        }

        /// <summary>Loads a PartnerTextCollection collection.</summary>
        public static Task<PartnerTextCollection> GetAsync(int idContact)
        {
            // The async path has no client shortcut and always goes through the data portal.
            return DataPortal.FetchAsync<PartnerTextCollection>(new Criteria(idContact));
        }

        #endregion Factory Methods

        private PartnerTextCollection()
        {
        }

        private PartnerTextCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <inheritdoc />
        protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnGetState(info);
            // The key "_idContact" must match the one read in OnSetState, or the id is lost when
            // the list is serialized.
            info.AddValue("_idContact", _idContact);
        }

        /// <inheritdoc />
        protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnSetState(info);
            _idContact = info.GetValue<int>("_idContact");
        }

        #region Data Access

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

            public int IDContact
            {
                get => ReadProperty(IDContactProperty);
                private set => LoadProperty(IDContactProperty, value);
            }

            public Criteria(int idContact)
            {
                IDContact = idContact;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            /// <inheritdoc />
            public override DataMap GetParameters(DataMap additionalParameters)
            {
                // Only calls the base, so the parameters are exactly what CriteriaBase builds from
                // the additional map.
                return base.GetParameters(additionalParameters);
            }
        }

        private void Fetch(Criteria criteria)
        {
            // The id is kept before querying, so the list knows its contact even when no rows come
            // back.
            _idContact = criteria.IDContact;

            DataMap map = new DataMap
            {
                { "IDOwner", ApplicationContext.User.Identity.IDOwner }
            };

            // The owner map is merged into the criteria parameters, and PartnerText.Get builds one
            // item from each returned DataMap.
            Fetch("pPartnerText_S", criteria.GetParameters(map), PartnerText.Get);
        }

        /// <summary>Saves all changed objects.</summary>
        public void Update()
        {
            // The batch scope is disposed after the loop, even if an item's Update throws.
            using (CollectionChangedBatch(false))
            {
                foreach (PartnerText item in this)
                {
                    // PartnerText.Update returns at once for items that are not dirty, so only
                    // changed entries call "pPartnerText_IUD".
                    item.Update();
                }
            }
        }

        #endregion Data Access

#pragma warning disable SA1124 // Do not use regions

        #region Overrides

#pragma warning restore SA1124 // Do not use regions

        /// <summary>Handles large changes for class's DataPortal_Fetch override operation execution.</summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>Handles large changes for class's DataPortal_Update override operation execution.</summary>
        protected override void DataPortalUpdate()
        {
            // If Update throws, Complete is never reached and the transaction scope is disposed
            // without completing.
            using (ITransactionScope transaction = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                transaction.Complete();
            }
        }

        #endregion Overrides
    }
}
