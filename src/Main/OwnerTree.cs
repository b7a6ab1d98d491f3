/*
 * Builds one node of a contact ownership tree. It holds the contact's ID, its object type and the
 * contact object itself, which is loaded on demand by object type, either through ContactGroup or
 * through the IContactLoader service. Nodes are created new through New/Create or read from a
 * DataMap through Get/Fetch. The node's display Name follows edits to its person or group contact
 * via OnChildChanged. Update saves the contact first and then writes the tree link. DeleteSelf
 * removes only that link.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using VELVITO.Library.Core;

namespace VELVITO.Library.Main
{
    /// <summary>
    /// Tree node that pairs a contact with its place under a parent node, which is found through
    /// the owning OwnerTreeCollection.
    /// </summary>
    [Serializable]
    public sealed class OwnerTree : TreeBase<OwnerTree>
    {
        /// <summary>
        /// The contact ID is read from the "ID" column of the fetched row, through the Mapping
        /// metadata.
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact,
            new IPropertyMetadata[]
            {
                new PropertyMetadata.Mapping("ID")
            });

        private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);

        private static readonly IPropertyInfo<VELVITO.Library.Core.Contact> ContactProperty = RegisterProperty<VELVITO.Library.Core.Contact>(p => p.Contact);

        /// <summary>
        /// IDParent uses int.MinValue to mean no parent, so here a root node reports 0 instead of
        /// int.MinValue.
        /// </summary>
        public int IDParentOrZero
        {
            get
            {
                if (IDParent != int.MinValue)
                {
                    return IDParent;
                }
                return 0;
            }
        }

        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
        }

        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        /// <summary>
        /// Lazy load: the first read starts loading the contact for this IDContact and
        /// IDObjectType, and later reads find the field already present and skip the switch.
        /// </summary>
        public VELVITO.Library.Core.Contact Contact
        {
            get
            {
                if (FieldManager.FieldExists(ContactProperty) == false)
                {
                    Func<int, Task<VELVITO.Library.Core.Contact>> factory;
                    switch (IDObjectType)
                    {
                        // Group contacts load through ContactGroup. Every other type needs a
                        // factory from IContactLoader, and a missing service or factory throws
                        // NotImplementedException before any load starts.
                        case (int)ContactObjectTypesEnum.CONTACT_GROUP:
                            LoadBasePropertyAsync<VELVITO.Library.Core.Contact, VELVITO.Library.Core.ContactGroup>(ContactProperty, () => VELVITO.Library.Core.ContactGroup.GetAsync(IDContact));
                            break;
                        default:
                            factory = ServiceProvider.GetService<VELVITO.Library.Core.IContactLoader>()?.GetGetAsyncFactory(IDObjectType) ?? throw new NotImplementedException();
                            LoadBasePropertyAsync<VELVITO.Library.Core.Contact, VELVITO.Library.Core.Contact>(ContactProperty, () => factory(IDContact));
                            break;
                    }
                }
                // Returns whatever the field holds when this line runs, as the load above goes
                // through LoadBasePropertyAsync.
                return ReadProperty(ContactProperty);
            }
        }

        /// <summary>
        /// Awaitable counterpart of the Contact getter. It loads only when ShouldLoadPropertyAsync
        /// says so and then stores the result with LoadProperty, so later calls just read the
        /// field.
        /// </summary>
        public async Task<VELVITO.Library.Core.Contact> EnsureContactAsync()
        {
            if (ShouldLoadPropertyAsync(ContactProperty))
            {
                VELVITO.Library.Core.Contact c = null;
                switch (IDObjectType)
                {
                    case (int)ContactObjectTypesEnum.CONTACT_GROUP:
                        c = await VELVITO.Library.Core.ContactGroup.GetAsync(IDContact);
                        break;
                    // For these listed types no loader is called, so c stays null when
                    // LoadProperty runs below.
                    case (int)ContactObjectTypesEnum.CONTACT_PERSON:
                    case (int)ContactObjectTypesEnum.CONTACT_HEADQUATER:
                    case (int)ContactObjectTypesEnum.CONTACT_ASSET:
                    case (int)ContactObjectTypesEnum.CONTACT_USER:
                    case (int)ContactObjectTypesEnum.CONTACT_RESELLER:
                    case (int)ContactObjectTypesEnum.CONTACT_FOLDER:
                        break;
                    // Types not listed above go through the IContactLoader factory, and a missing
                    // service or factory throws NotImplementedException.
                    default:
                        var factory = ServiceProvider.GetService<VELVITO.Library.Core.IContactLoader>()?.GetGetAsyncFactory(IDObjectType)
                            ?? throw new NotImplementedException();
                        c = await factory(IDContact);
                        break;
                }

                LoadProperty(ContactProperty, c);
            }
            return ReadProperty(ContactProperty);
        }

        /// <summary>
        /// Walks up from this node's parent through the owning collection and returns the nearest
        /// ancestor whose type is CONTACT_HEADQUATER. The node itself is never returned. The result
        /// is null when the node is not inside an OwnerTreeCollection or when the chain ends
        /// without a headquarter.
        /// </summary>
        public OwnerTree ParentBranch
        {
            get
            {
                var thisTree = TryGetParent(out OwnerTreeCollection tree) ? tree : null;
                var parent = thisTree?.GetItem(IDParent);

                // The loop ends once GetItem returns null for an ID, for example a root's
                // IDParent, or once a headquarter is reached.
                while (parent != null && parent.IDObjectType != (int)ContactObjectTypesEnum.CONTACT_HEADQUATER)
                {
                    parent = thisTree.GetItem(parent.IDParent);
                }

                return parent;
            }
        }

        /// <summary>
        /// Maps the object type to an icon key. Person and user share one key, and any type not
        /// listed gets the default key.
        /// </summary>
        public string IDIcon
        {

            get
            {
                switch (IDObjectType)
                {
                    case (int)ContactObjectTypesEnum.CONTACT_PERSON: return "ID:8075";
                    case (int)ContactObjectTypesEnum.CONTACT_HEADQUATER: return "ID:1609";
                    case (int)ContactObjectTypesEnum.CONTACT_RESELLER: return "ID:8732";
                    case (int)ContactObjectTypesEnum.CONTACT_ASSET: return "ID:8270";
                    case (int)ContactObjectTypesEnum.CONTACT_GROUP: return "ID:8103";
                    case (int)ContactObjectTypesEnum.CONTACT_USER: return "ID:8075";
                    case (int)ContactObjectTypesEnum.CONTACT_FOLDER: return "ID:1306";
                    default: return "ID:0016";
                }
            }
        }

        /// <summary>
        /// Keeps Name in step with the loaded contact. Only property changes raised by this node's
        /// own Contact are handled. Events that carry no PropertyChangedArgs are ignored.
        /// </summary>
        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            base.OnChildChanged(e);

            if (e.PropertyChangedArgs == null) return;

            switch (e.PropertyChangedArgs.PropertyName)
            {
                case nameof(ContactPersonEdit.Prefix):
                case nameof(ContactPersonEdit.FirstName):
                case nameof(ContactPersonEdit.MiddleName):
                case nameof(ContactPersonEdit.LastName):
                case nameof(ContactPersonEdit.Suffix):
                    {
                        // A change to one of the five name parts of this node's contact rebuilds
                        // the whole display name. The contact is cast to ContactPersonEdit for
                        // this.
                        if (e.ChildObject == Contact)
                        {
                            var obj = (ContactPersonEdit)Contact;
                            var name = string.Empty;

                            // Order is last, middle, first, then prefix after a comma. For example
                            // LastName "Smith", no MiddleName, FirstName "Anna" and Prefix "Dr."
                            // give "Smith Anna, Dr.".
                            name = obj.LastName;
                            if (string.IsNullOrEmpty(obj.MiddleName) == false)
                            {
                                name += $" {obj.MiddleName}";
                            }

                            if (string.IsNullOrEmpty(obj.FirstName) == false)
                            {
                                name += $" {obj.FirstName}";
                            }

                            if (string.IsNullOrEmpty(obj.Prefix) == false)
                            {
                                name += $", {obj.Prefix}";
                            }

                            if (string.IsNullOrEmpty(obj.Suffix) == false)
                            {
                                name += $"{(string.IsNullOrEmpty(obj.Prefix) ? "" : ", ")}{obj.Suffix}";
                            }

                            SetName(name);
                        }

                        break;
                    }
                // For a Name change on the contact, the contact's own Name is copied as is.
                case nameof(ContactGroup.Name):
                    {
                        if (e.ChildObject == Contact)
                        {
                            SetName(Contact.Name);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Raises the Name change notification only when the value really differs, so rebuilding an
        /// unchanged name sends no event.
        /// </summary>
        private void SetName(string name)
        {
            if (Name != name)
            {
                Name = name;
                OnPropertyChanged(nameof(Name));
            }
        }

        internal void PassToFileRepository()
        {
            if (FieldManager.FieldExists(ContactProperty) == false) return;
        }

        /// <summary>
        /// Creates a new node. The first argument becomes Criteria.IDObjectType, which Create uses
        /// to pick the kind of contact to make.
        /// </summary>
        internal static OwnerTree New(int idContact, string numID, int idCountry)
        {
            var obj = new OwnerTree();
            obj.Create(new Criteria(idContact, numID, idCountry));
            return obj;
        }

        internal static OwnerTree Get(DataMap map)
        {
            return new OwnerTree(map);
        }

        private OwnerTree(DataMap map)
        {
            Fetch(map);
        }

        private OwnerTree()
        {
        }

        private OwnerTree(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        /// <summary>
        /// The object type must be loaded first, because the branch below reads IDObjectType to
        /// choose between ContactGroup.New and the loader's New. A missing loader throws
        /// NotImplementedException.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty(IDObjectTypeProperty, criteria.IDObjectType);

            VELVITO.Library.Core.Contact obj = null;

            if (IDObjectType == (int)ContactObjectTypesEnum.CONTACT_GROUP)
            {
                obj = ContactGroup.New();
            }
            else
            {
                obj = ServiceProvider.GetService<VELVITO.Library.Core.IContactLoader>()?.New(IDObjectType)
                    ?? throw new NotImplementedException();
            }

            // The node copies its ID and Name from the fresh contact and keeps the contact, so the
            // Contact getter won't load it again.
            LoadProperty(IDContactProperty, obj.IDContact);
            Name = obj.Name;
            LoadProperty(ContactProperty, obj);

            // The node's ID is the contact ID. Update later refreshes both once the contact has
            // been saved.
            ID = IDContact;
        }

        /// <summary>
        /// MarkOld after filling the values, so a node read from data is not treated as new or
        /// dirty.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Saves the contact before the tree row. A new contact must be stored first so that its
        /// IDContact is known when the link row is written.
        /// </summary>
        protected override void Update()
        {
            if (IsDirty == false) return;

            // Reading Contact here starts the lazy load if the field is still empty.
            Contact.Update();

            if (IsSelfDirty)
            {
                #region Data Portal

                // For a new node the contact's saved ID replaces the one taken at creation.
                // UpdateIDAndReferences passes it on before the insert uses IDContact.
                if (IsNew)
                {
                    LoadProperty(IDContactProperty, Contact.IDContact);
                    UpdateIDAndReferences(IDContact);
                }

                // Writes the link between IDContact and IDParent. A root sends int.MinValue as
                // IDContactParent.
                var persister = ServiceProvider.GetService<IPersister>();
                persister.Execute(
                    "pContactStructTree_I",
                    new DataMap(2)
                    {
                        { "IDContact", IDContact },
                        { "IDContactParent", IDParent }
                    });

                #endregion
            }

            MarkOld();
        }

        /// <summary>
        /// A new node has no stored row, so there is nothing to delete. Otherwise the link row for
        /// IDContact is removed.
        /// </summary>
        protected override void DeleteSelf()
        {
            if (IsDirty == false || IsNew) return;

            #region Data Portal

            var persister = ServiceProvider.GetService<IPersister>();
            persister.Execute(
                "pContactStructTree_D",
                new DataMap(1)
                {
                    { "IDContact", IDContact }
                });

            #endregion

            // After deletion the node counts as new again, so a later Update would insert it anew.
            MarkNew();
        }

        /// <summary>
        /// Carries the creation values through to Create. The private serialization constructor
        /// lets it be rebuilt from SerializationInfo.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            private static readonly IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID);
            private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);

            public int IDObjectType
            {
                get { return ReadProperty(IDObjectTypeProperty); }
                private set => LoadProperty(IDObjectTypeProperty, value);
            }

            public string NumID
            {
                get { return ReadProperty(NumIDProperty); }
                private set => LoadProperty(NumIDProperty, value);
            }

            public int IDCountry
            {
                get { return ReadProperty(IDCountryProperty); }
                private set => LoadProperty(IDCountryProperty, value);
            }

            public Criteria(int idObjectType, string numID, int idCountry)
            {
                IDObjectType = idObjectType;
                NumID = numID;
                IDCountry = idCountry;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }
        }
    }
}
