using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

using System;
using System.Linq;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Validation;
using AvalancheX.Security;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using AvalancheX.Business.ObjectLogging;

using BRATEREX.Library.Properties;
using AvalancheX.Extensions;

namespace VELVITO.Library.Core
{
    [Serializable]
    public abstract class Contact : BusinessBase<Contact>, ILogChange
    {
        /// <summary>
        /// Codes the contact classes single out.
        /// </summary>
        public static class Enum
        {
            /// <summary>
            /// Contact text types (ContactText.IDTextType, dial "ContactTextTypeX").
            /// </summary>
            public static class TextType
            {
                /// <summary>
                /// The vehicle-register data of a vehicle, kept as JSON (Contact/ContactVehicleRegister.cs).
                /// No code for it appears in the code; the dial row must use this one.
                /// </summary>
                public const int ContactTextRegisterData = 1210;
            }

            /// <summary>
            /// Country of a vehicle's registration (ContactVehicle.IDRegistrationCountry): the
            /// owner's country id.
            /// </summary>
            public enum VehicleRegistrationCountry
            {
                CzechRepublic = (int)BRATEREX.Library.Properties.Country.CzechRepublic
            }
        }

        #region Properties

        /// <summary>
        /// Shared by every Contact subclass in the process; it is not set anywhere in this class.
        /// </summary>
        protected static int _lastNewIDContact = 0;

        /// <summary>
        /// Gets business object property value.
        /// </summary>
        protected static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, () => Resources.Contact_IDContact, new Key());
        /// <summary>
        /// Gets business object property value.
        /// </summary>
        public int IDContact
        {
            get { return this.ReadProperty(IDContactProperty); }
        }

        /// <summary>
        /// Gets or sets business object property value.
        /// </summary>
        protected static IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, () => Resources.Contact_Name, new LogHistory("CONTACT.NAME"));
        /// <summary>
        /// Gets or sets business object property value.
        /// </summary>
        public string Name
        {
            get { return this.ReadProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }            
        }

        protected static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType
        {
            get { return this.ReadProperty(IDObjectTypeProperty); }
        }

        /// <summary>
        /// Gets business object property value.
        /// </summary>
        protected static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, new Insert(false), new Update(false), new LogHistory("CONTACT.IDSTATE", null, false));
        /// <summary>
        /// Gets business object property value.
        /// </summary>
        public int IDState
        {
            get { return this.ReadProperty(IDStateProperty); }
        }

        /// <summary>
        /// Gets business object property value.
        /// </summary>
        protected static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, () => Resources.Object_Version, new Insert(false), new Update(false));
        /// <summary>
        /// Gets business object property value.
        /// </summary>
        public int Version
        {
            get { return this.ReadProperty(VersionProperty); }
        }

        /// <summary>
        /// Gets item object type.
        /// </summary>
        public LogType LogType
        {
            get
            {
                // ByParent: change history for a contact is recorded under its parent object.
                return LogType.ByParent;
            }
        }
        #endregion

        #region Business Rules

        /// <summary>
        /// Adds validation rules for the name.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // The priorities order the checks: the required rule at 0 runs before the
            // maximum-length rule at 1.
            this.ValidationRules.AddRule(CommonRules.StringRequired, new RuleArgs(NameProperty), 0);
            // Names are limited to 255 characters.
            this.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NameProperty, 255), 1);
        }

        #endregion

        #region Constructors

        protected Contact()
        { }

        protected Contact(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Used for deserialization */ }

        #endregion

        #region Business Methods

        /// <summary>
        /// Updates in the database all changes made on the current <see cref="Contact"/> object.
        /// </summary>
        public virtual void Update()
        {
            // do nothing
        }

        /// <summary>
        /// Self deletes the current <see cref="Contact"/> object from database.        
        /// </summary>               
        protected internal void DeleteSelf()
        {
            // if we're not dirty then don't update database
            if (!this.IsDirty || this.IsNew)
                return;
            
            IPersister persister = AvalancheX.Services.ServiceProvider.GetService<IPersister>();

            var map = new DataMap
                        {
                            { "IDContact", this.IDContact }
                            , { "IDUser", ApplicationContext.User.Identity.IDUser }
                            , { new DataMapping("Version", typeof(int)), this.FieldManager.FieldHasValue(VersionProperty) ? this.Version : (int?)null }
                        };
            // The deleting user and the version are passed along with the contact id.
            persister.Execute("pContact_D", map, -1, true);
                                    
            // Marking new afterwards means repeat calls to DeleteSelf skip the database.
            this.MarkNew();
        }
        #endregion

        #region Criteria

        [Serializable]
        protected class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            public Criteria(int idContact)
            {
                this.IDContact = idContact;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { /* Used for deserialization */ }
        }

        #endregion
    }
}
