/*
 * Represents one identification entry of a contact: an ident type and a free-text value. It has no
 * DataPortal methods and no public Get, so a parent builds it with New or from a fetched DataMap
 * row and calls Update or DeleteSelf. Both saving and deleting use the same pContactIdent_DIU
 * procedure. The nested CreateCriteria carries the contact and object-type IDs into Create.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using System;
using System.Runtime.Serialization;
using VECTON.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ContactIdent : BusinessBase<ContactIdent>
    {
        /// <summary>
        /// Parameter names of the criteria by which the idents are fetched (pContactIdent_S).
        /// </summary>
        internal static class CriteriaProperties
        {
            public const string IDContact = "IDContact";
            public const string IDObjectType = "IDObjectType";
        }

        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        private static readonly IPropertyInfo<int> IDIdentTypeProperty = RegisterProperty<int>(p => p.IDIdentType, Resources.ContactIdent_IDIdentType);
        /// <summary>
        /// Excluded from insert and update mapping, and exposed without a setter, so after Create
        /// or fetch the object type only changes by reloading.
        /// </summary>
        private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static readonly IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, Resources.ContactIdent_Value);

        public int IDContact
        {
            get => ReadProperty(IDContactProperty);
            internal set => SetProperty(IDContactProperty, value);
        }

        public int IDIdentType
        {
            get => ReadProperty(IDIdentTypeProperty);
            set => SetProperty(IDIdentTypeProperty, value);
        }

        public int IDObjectType => ReadProperty(IDObjectTypeProperty);

        
        public string Value
        {
            get => ReadProperty(ValueProperty);
            set => SetProperty(ValueProperty, value);
        }


        /// <summary>
        /// Resolves the display name on every read by looking up the "IdentTypeX" dial entry whose
        /// ID matches IDIdentType and taking its Name.
        /// </summary>
        public string IdentType => (string)ToolSupport.GetDial("IdentTypeX").GetEntry("ID",IDIdentType).GetPropertyValue("Name");
            
        protected override void AddBusinessRules()
        {
            // Only the ident type is required; Value may be empty but is limited to 200
            // characters.
            ValidationRules.AddRule(ValueRequired<int>, new RuleArgs(IDIdentTypeProperty));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(ValueProperty, 200));
        }

        /// <summary>
        /// Builds the object directly rather than through DataPortal, so creation runs wherever the
        /// caller runs.
        /// </summary>
        public static ContactIdent New(int idContact, int idObjectType)
        {
            var contactIdent = new ContactIdent();
            contactIdent.Create(new CreateCriteria(idContact, idObjectType));
            return contactIdent;
        }

        /// <summary>
        /// Used with one fetched row: the constructor loads the values with FetchValues and marks
        /// the object old, so a freshly loaded ident is not dirty.
        /// </summary>
        internal static ContactIdent Get(DataMap map)
        {
            return new ContactIdent(map);
        }

        private ContactIdent(DataMap map) : this()
        {
            Fetch(map);
        }

        private ContactIdent() { }

        private ContactIdent(SerializationInfo info, StreamingContext context) 
            : base(info, context) { }

        private void Create(CreateCriteria criteria)
        {
            LoadProperty(IDContactProperty, criteria.IDContact);
            // The ident type starts at ID 1, so the required-type rule has a value to check when
            // the object is created.
            LoadProperty(IDIdentTypeProperty, 1);
            LoadProperty(IDObjectTypeProperty, criteria.IDObjectType);
            // Validation runs at creation, so broken rules are already known before any edit.
            ValidationRules.CheckRules();
        }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        internal void Update()
        {
            // A clean ident makes no database call; IDUser is the only value added explicitly to
            // the map passed to the inherited Update.
            if (!IsDirty) return;

            var map = new DataMap
            {
                { "IDUser", ApplicationContext.User.Identity.IDUser},
            };

            Update("pContactIdent_DIU", map);

            MarkOld();
        }

        internal void DeleteSelf()
        {
            // Only an ident that is dirty and not new goes on to the procedure; a new one returns
            // early without a database call.
            if (!IsDirty) return;
            if (IsNew) return;

            var persister = ServiceProvider.GetService<IPersister>();

            // Passes the IDContact and IDIdentType pair together with the current user to the
            // procedure.
            var map = new DataMap
            {
                { "IDContact", IDContact},
                { "IDIdentType", IDIdentType},
                { "IDUser", ApplicationContext.User.Identity.IDUser},
            };

            persister.Execute("pContactIdent_DIU", map);

            // After the delete the object is marked new, so a later Update would treat it as not
            // yet stored.
            MarkNew();
        }

        /// <summary>
        /// Carries the two IDs that New passes to Create; the setters are private and use
        /// LoadProperty, so values are set only through the constructor.
        /// </summary>
        [Serializable]
        private sealed class CreateCriteria : CriteriaBase<CreateCriteria>
        {
            private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);

            public int IDContact
            {
                get => ReadProperty(IDContactProperty);
                private set => LoadProperty(IDContactProperty, value);
            }

            public int IDObjectType
            {
                get => ReadProperty(IDObjectTypeProperty);
                private set => LoadProperty(IDObjectTypeProperty, value);
            }

            public CreateCriteria(int idContact, int idObjectType)
            {
                IDContact = idContact;
                IDObjectType = idObjectType;
            }

            private CreateCriteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }
    }
}
