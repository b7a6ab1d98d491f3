/*
 * Holds one network address of a contact: an address type ID, the contact ID and a text value,
 * kept as registered properties so the base class can track and log changes. New runs Create,
 * which defaults the type to Email, stores the suppress flag and checks rules at once; Get loads a
 * stored row and marks it old. The rule methods all read _suppressValidation first and report
 * success while it is set, so callers can build or load incomplete entries without errors. Update
 * and DeleteSelf both send the entry to the same stored procedure and then reset the object's
 * state so it is not persisted twice.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using AvalancheX.Security;
using BRATEREX.Library.Properties;

#endregion Using Directives

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ContactAddressNet : BusinessBase<ContactAddressNet>, ILogChange
    {
        /// <summary>
        /// Read by every rule method below; marked NonSerialized, so a deserialized copy starts
        /// with false and validates normally.
        /// </summary>
        [NonSerialized]
        private bool _suppressValidation;

        private static IPropertyInfo<Int32> IDContactProperty;
        private static IPropertyInfo<Int32> IDContactAddressNetTypeProperty;
        private static IPropertyInfo<String> ValueProperty;

        /// <summary>
        /// The two ID properties must be registered before ValueProperty, because its LogHistory
        /// takes both of them; in the other order it would be handed null fields.
        /// </summary>
        static ContactAddressNet()
        {
            IDContactProperty = RegisterProperty<Int32>(p=>p.IDContact);
            IDContactAddressNetTypeProperty = RegisterProperty<Int32>(p => p.IDContactAddressNetType, BRATEREX.Library.Properties.Resources.ContactAddressNet_IDContactAddressNetType);
            // Value changes are logged under "CONTACTADDRESSNET", keyed by the contact ID and by
            // the type ID, which is read through the same "ContactAddressNetTypeX" dial that the
            // collection uses to turn codes into IDs.
            ValueProperty = RegisterProperty<String>(p => p.Value, BRATEREX.Library.Properties.Resources.ContactAddressNet_Value, new LogHistory("CONTACTADDRESSNET", IDContactProperty, (IDContactAddressNetTypeProperty,"ContactAddressNetTypeX")));
        }

        #region Business Properties

        public Int32 IDContact
        {
            get { return ReadProperty<Int32>(IDContactProperty); }
            // Internal so that only the owning collection can move the entry to another contact;
            // unlike ChangeIDContact, this goes through SetProperty like any other edit.
            internal set { SetProperty<Int32>(IDContactProperty, value, null); }
        }

        public Int32 IDContactAddressNetType
        {
            get { return ReadProperty<Int32>(IDContactAddressNetTypeProperty); }
            set { SetProperty<Int32>(IDContactAddressNetTypeProperty, value, null); }
        }

        public String Value
        {
            get { return ReadProperty<String>(ValueProperty); }
            set { SetProperty<String>(ValueProperty, value, null); }
        }

        /// <summary>
        /// Reports this object to change logging as a child held in a collection.
        /// </summary>
        public LogType LogType
        {
            get { return LogType.CollectionChild; }
        }

        #endregion Business Properties
        
        #region Business Methods

        /// <summary>
        /// Changes only the flag; rules are not run again here, so results already recorded stay
        /// until the next check.
        /// </summary>
        internal void SuppressValidation(bool value)
        {
            _suppressValidation = value;
        }

        /// <summary>
        /// Loads the ID without the SetProperty path and then calls MarkClean, so moving a copied
        /// entry to a new contact does not count as an edit.
        /// </summary>
        internal void ChangeIDContact(int idContact)
        {
            LoadProperty<Int32>(IDContactProperty, idContact);
            MarkClean();
        }
        
        #endregion Business Methods

        #region Business Rules

        /// <summary>
        /// The type ID and Value are both required, and Value is capped at 255 characters; the
        /// required check on Value is added with priority 0 and the length check with priority 1.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(ValueRequired<Int32>, new RuleArgs(IDContactAddressNetTypeProperty));
            ValidationRules.AddRule(ValueRequired<string>, new RuleArgs(ValueProperty), 0);
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(ValueProperty, 255), 1);
        }

        /// <summary>
        /// Wraps the common required rule so the suppress flag is honoured: with the flag set it
        /// returns success even when Value is empty.
        /// </summary>
        public static RuleResult ValueRequired<T>(object target, RuleArgs e) where T : IComparable
        {
            var contactAddressNet = target as ContactAddressNet;
            if (contactAddressNet._suppressValidation) return new RuleResult(true);

            return CommonRules.ValueRequired<T>(target, e);
        }

        /// <summary>
        /// Same wrapper for the length limit: a 300-character Value fails against the 255 cap
        /// unless validation is suppressed.
        /// </summary>
        private static RuleResult StringMaxLength(object target, RuleArgs e)
        {
            var contactAddressNet = target as ContactAddressNet;
            if (contactAddressNet._suppressValidation) return new RuleResult(true);

            return CommonRules.StringMaxLength(target, e);
        }

        private static RuleResult ValidateValueFormat(object target, RuleArgs e)
        {
            bool result = true;
            var addressNet = target as ContactAddressNet;

            if (addressNet._suppressValidation) return new RuleResult(true);

            if (addressNet.IDContactAddressNetType == (int)AddressNetTypes.Email)
            {
                RegExRuleArgs args = new RegExRuleArgs(ValueProperty, RegExPatterns.SimpleEmail, RegExRuleArgs.NullResultOptions.FailRule);
                return CommonRules.RegExMatch(target, args);
            }
            else if (addressNet.IDContactAddressNetType == (int)AddressNetTypes.Url)
            {
                return CommonRules.UriWellFormed(target, e);
            }
            else if (addressNet.IDContactAddressNetType == (int)AddressNetTypes.Facebook)
            {
                return CommonRules.UriWellFormed(target, e);
            }
            else return new RuleResult(result);
        }
        
        #endregion Business Rules

        #region Factory Methods

        /// <summary>
        /// Builds the object with the private constructor and runs Create on it; the type comes
        /// back as Email, so callers that need another type set it afterwards.
        /// </summary>
        internal static ContactAddressNet New(int idContact, bool suppressValidation = false)
        {
            var item = new ContactAddressNet();
            item.Create(new CreateCriteria(idContact, suppressValidation));
            return item;
        }

        /// <summary>
        /// Carries the contact ID and the suppress flag from New into Create.
        /// </summary>
        [Serializable]
        private sealed class CreateCriteria : CriteriaBase<CreateCriteria>
        {
            private static readonly IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>(p=>p.IDContact);
            public Int32 IDContact { get { return ReadProperty<Int32>(IDContactProperty); } private set {  LoadProperty<Int32>(IDContactProperty, value); } }
            private static readonly IPropertyInfo<bool> SuppressValidationProperty = RegisterProperty<bool>(p => p.SuppressValidation);
            public bool SuppressValidation { get { return ReadProperty<bool>(SuppressValidationProperty); } private set { LoadProperty<bool>(SuppressValidationProperty, value); } }

            public CreateCriteria(int idContact, bool suppressValidation)
			{
				IDContact = idContact;
                SuppressValidation = suppressValidation;
            }
		}

        /// <summary>
        /// Wraps one row of a fetch result; the collection passes this method to its Fetch as the
        /// factory for each row.
        /// </summary>
        internal static ContactAddressNet Get(DataMap map)
        {
            return new ContactAddressNet(map);
        }

        private ContactAddressNet(DataMap map)
        {
            // Fetch marks the object old, so rows loaded here are treated as already stored.
            Fetch(map);
        }


        #endregion Factory Methods

        #region Data Access

        [Serializable]
        public sealed  class FetchCriteria : CriteriaBase<FetchCriteria>
        {
			private static readonly IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>(p=>p.IDContact);
			public Int32 IDContact { get { return ReadProperty<Int32>(IDContactProperty); } private set {  LoadProperty<Int32>(IDContactProperty, value); } }
			private static readonly IPropertyInfo<Int32> IDContactAddressNetTypeProperty = RegisterProperty<Int32>(p=>p.IDContactAddressNetType);
			public Int32 IDContactAddressNetType { get { return ReadProperty<Int32>(IDContactAddressNetTypeProperty); } private set {  LoadProperty<Int32>(IDContactAddressNetTypeProperty, value); } }

            public FetchCriteria(int idContact, int idContactAddressNetType)
			{
				IDContact = idContact;
				IDContactAddressNetType = idContactAddressNetType;
            }

            private FetchCriteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

		private ContactAddressNet()
        {
        }

		/// <summary>
		/// Serialization constructor; it only hands the data to the base class.
		/// </summary>
		private ContactAddressNet(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The flag is stored before CheckRules. For example, New(5, true) gives contact 5, type
        /// Email and an empty Value, and the required rule still passes because the flag is already
        /// set.
        /// </summary>
        private void Create(CreateCriteria criteria )
        {
            LoadProperty<Int32>(IDContactProperty, criteria.IDContact);
            LoadProperty<Int32>(IDContactAddressNetTypeProperty, (int)AddressNetTypes.Email);
            _suppressValidation = criteria.SuppressValidation;

            ValidationRules.CheckRules();
        }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Clean objects are skipped. Only IDUser is added here; the base Update is given the
        /// procedure name and this map, and MarkOld afterwards keeps the same entry from being sent
        /// again.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty) return;

            DataMap parameters = new DataMap(1);
            parameters.Add("IDUser", ApplicationContext.User.Identity.IDUser);
            Update("pContactAddressNet_DIU", parameters);

            MarkOld();
        }

        /// <summary>
        /// New entries were never stored, so there is nothing to delete for them; entries that are
        /// not dirty are skipped too. The row is found by the contact ID and type ID pair, and
        /// MarkNew leaves the object as unsaved.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty || IsNew) return;
            var persister = ServiceProvider.GetService<IPersister>();

            var parameters = new DataMap(2);
            parameters.Add("IDContact", IDContact);
            parameters.Add("IDContactAddressNetType", IDContactAddressNetType);
            parameters.Add("IDUser", ApplicationContext.User.Identity.IDUser);
            persister.Execute("pContactAddressNet_DIU", parameters);

            MarkNew();
        }        
        #endregion Data Access
    }
}
