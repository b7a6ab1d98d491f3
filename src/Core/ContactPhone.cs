/*
 * One phone entry of a contact: a type id, a type code and a number value, with length rules on
 * code and value and change logging on the value. Objects come from New, which sets only the
 * contact id and runs the rules, or from Get, which fills the fields from a DataMap row and marks
 * them old. Update and DeleteSelf both write through the pContactPhone_DIU procedure. A flag the
 * owning collection sets can switch the length rules off. The two static AddPhoneNumberPrefix
 * overloads turn a number into international form for a country given by id or by code.
 */
using System;
using AvalancheX;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using CommonRules = AvalancheX.Validation.CommonRules;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ContactPhone : AvalancheX.BusinessBase<ContactPhone>, ILogChange
    {
        /// <summary>
        /// Marked NonSerialized, so serializers that honour the attribute leave it out and a
        /// restored copy starts with false.
        /// </summary>
        [NonSerialized]
        private bool _suppressValidation;

        /// <summary>
        /// Only sets the flag; it does not re-run the rules, so results already recorded stay until
        /// the rules are checked again.
        /// </summary>
        internal void SuppressValidation(bool value)
        {
            _suppressValidation = value;
        }

        #region Business Rules

        /// <summary>
        /// Both rules go through the local StringMaxLength wrapper instead of CommonRules directly,
        /// so the flag can bypass them: code at most 50 characters, value at most 255.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.ValidationRules.AddRule(new RuleHandler(StringMaxLength), new CommonRules.MaxLengthRuleArgs(ContactPhoneCodeProperty, 50));
            base.ValidationRules.AddRule(new RuleHandler(StringMaxLength), new CommonRules.MaxLengthRuleArgs(ValueProperty, 255));
        }

        /// <summary>
        /// Returns success when the flag is set and otherwise defers to the common length check.
        /// The as-cast expects target to be a ContactPhone; any other type gives null and a
        /// NullReferenceException on the flag read.
        /// </summary>
        static RuleResult StringMaxLength(object target, RuleArgs e)
        {
            if ((target as ContactPhone)._suppressValidation)
            {
                return true;
            }
            return CommonRules.StringMaxLength(target, e);
        }

        static RuleResult RegExMatch(object target, RuleArgs e)
        {
            if ((target as ContactPhone)._suppressValidation)
            {
                return true;
            }
            return CommonRules.RegExMatch(target, e);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Built locally without the data portal. suppressValidation travels in the criteria, so
        /// the flag is already set when Create first runs the rules.
        /// </summary>
        internal static ContactPhone New(int idContact, bool suppressValidation = false)
        {
            var obj = new ContactPhone();
            obj.Create(new CreateCriteria(idContact, suppressValidation));
            return obj;
        }

        /// <summary>
        /// Builds one object from one DataMap row; ContactPhoneCollection passes this method as its
        /// row factory when fetching.
        /// </summary>
        internal static ContactPhone Get(DataMap map)
        {
            return new ContactPhone(map);
        }

        #endregion

        #region Criteria

        [Serializable]
        private sealed class CreateCriteria : AvalancheX.CriteriaBase<CreateCriteria>
        {
            static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            static AvalancheX.Business.FieldManager.IPropertyInfo<bool> SuppressValidationProperty = RegisterProperty<bool>(p => p.SuppressValidation);

            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            public bool SuppressValidation
            {
                get { return ReadProperty(SuppressValidationProperty); }
                private set { LoadProperty(SuppressValidationProperty, value); }
            }

            public CreateCriteria(int idContact, bool suppressValidation)
            {
                IDContact = idContact;
                SuppressValidation = suppressValidation;
            }

            private CreateCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            { /* required for serialization */ }
        }

        #endregion

        #region Property Info

        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
            // The internal setter lets ContactPhoneCollection.IDContact push the owner's id into
            // each item through SetProperty, unlike ChangeIDContact, which uses LoadProperty.
            internal set { SetProperty(IDContactProperty, value); }
        }
        static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        public int IDContactPhoneType
        {
            get { return ReadProperty(IDContactPhoneTypeProperty); }
            set { SetProperty(IDContactPhoneTypeProperty, value); }
        }
        static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactPhoneTypeProperty = RegisterProperty<int>(p => p.IDContactPhoneType);

        public string ContactPhoneCode
        {
            get { return ReadProperty(ContactPhoneCodeProperty); }
            set { SetProperty(ContactPhoneCodeProperty, value); }
        }
        static AvalancheX.Business.FieldManager.IPropertyInfo<string> ContactPhoneCodeProperty = RegisterProperty<string>(p => p.ContactPhoneCode, Resources.ContactPhone_ContactPhoneCode, new AvalancheX.Business.FieldManager.PropertyMetadata.Mapping("Code"), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public string Value
        {
            get { return ReadProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }
        static AvalancheX.Business.FieldManager.IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, Resources.ContactPhone_Value, new AvalancheX.Business.ObjectLogging.LogHistory("CONTACTPHONE", IDContactProperty, (IDContactPhoneTypeProperty, "ContactPhoneTypeX")));

        public LogType LogType
        {
            get { return LogType.Value; }
        }

        #endregion

        /// <summary>
        /// Puts the international dialling prefix of the given country in front of the phone number.
        /// </summary>
        /// <param name="number">The phone number.</param>
        /// <param name="idCountry">The country identifier.</param>
        /// <returns>The phone number with the country prefix.</returns>
        public static string AddPhoneNumberPrefix(string number, int idCountry)
        {
            var result = number;
            // Null, empty or whitespace-only input yields string.Empty, not null.
            if (number == null || string.IsNullOrEmpty(number.Trim()))
                return string.Empty;

            // int.MinValue means no country: the number comes back unchanged, untrimmed and
            // without a prefix.
            if (idCountry != int.MinValue)
            {
                string countryCode = string.Empty;
                // Only the ids listed here are known. The leading zeros are plain decimal in C#,
                // so 013 is 13 and 020 is 20.
                switch (idCountry)
                {
                    case 013: countryCode = "43";
                    break;
                    case 020: countryCode = "32";
                    break;
                    case 053: countryCode = "420";
                    break;
                    case 054: countryCode = "49";
                    break;
                    case 071: countryCode = "33";
                    break;
                    case 093: countryCode = "36";
                    break;
                    case 102: countryCode = "39";
                    break;
                    case 153: countryCode = "31";
                    break;
                    case 166: countryCode = "48";
                    break;
                    case 185: countryCode = "421";
                    break;
                    // Any other id throws, even when the number already starts with "+".
                    default:
                        throw new NotImplementedException(string.Format(Resources.ContactPhone_PhoneNumberPrefixException, idCountry));
                }

                // A leading "00" becomes "+", and the checks below are then skipped so that
                // result is kept.
                if (number.StartsWith("00"))    
                result = number.Substring(2).Insert(0, "+");
                else if (number.StartsWith(countryCode))
                    result = number.Insert(0, "+");
                else if (!number.StartsWith("+"))
                    result = number.Insert(0, "+" + countryCode);
            }
            // Example with id 13 (code "43"): "0043 1234" becomes "+43 1234", "431234" becomes
            // "+431234", "+431234" stays as it is, and "1234" becomes "+431234". A national number
            // such as "01234" keeps its zero and becomes "+4301234". Blanks inside the number are
            // kept.
            return result;
        }

        /// <summary>
        /// Puts the international dialling prefix of the country with the given code in front of the phone number.
        /// </summary>
        /// <param name="number">The phone number.</param>
        /// <param name="countryCode">The country code.</param>
        public static string AddPhoneNumberPrefix(string number, string countryCode)
        {
            // A null or empty code leaves int.MinValue, so the id overload returns the number
            // unchanged, or string.Empty if it is blank. Otherwise the code is looked up in the
            // CountryX dial and the entry's ID selects the prefix.
            var idCtry = int.MinValue;
            if (!string.IsNullOrEmpty(countryCode))
            {
                var entry = ToolSupport.GetDial("CountryX").GetEntry("Code", countryCode);
                idCtry = entry.ID;
            }
            return AddPhoneNumberPrefix(number, idCtry);
        }

        /// <summary>
        /// Writes the contact id with LoadProperty and then calls MarkClean. The collection calls
        /// this when it copies another contact's phones to a new owner.
        /// </summary>
        internal void ChangeIDContact(int idContact)
        {
            LoadProperty(IDContactProperty, idContact);
            MarkClean();
        }

        #region Data Access

        /// <summary>
        /// The flag is set before CheckRules, so with suppression on the length rules pass from the
        /// start.
        /// </summary>
        void Create(CreateCriteria criteria)
        {
            LoadProperty(IDContactProperty, criteria.IDContact);
            _suppressValidation = criteria.SuppressValidation;
            ValidationRules.CheckRules();
        }

        private ContactPhone(DataMap map) : this()
        {
            Fetch(map);
        }

        private ContactPhone()
        { /* require use of factory methods */ }

        /// <summary>
        /// FetchValues fills the registered properties from the row. MarkOld then flags the object
        /// as existing, which is the state Update and DeleteSelf rely on.
        /// </summary>
        void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Skipped when unchanged. Writes through pContactPhone_DIU with the current user's IDUser
        /// added to the parameters, then MarkOld flags the object as saved.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
                return;
            else
            {
                base.Update("pContactPhone_DIU", new DataMap
                {
                    { "IDUser", AvalancheX.ApplicationContext.User.Identity.IDUser },

                }, -1, true);

                MarkOld();
            }
        }

        /// <summary>
        /// Returns without work when the object is unchanged or was never stored. It calls the same
        /// procedure as Update, passing only the contact id, the type id and the user, and no
        /// value. MarkNew then flags the object as not stored.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty || IsNew)
                return;
            else
            {
                var persister = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.IPersister>();
                persister.Execute("pContactPhone_DIU", new DataMap
                {
                    { "IDContact", IDContact },
                    { "IDContactPhoneType", IDContactPhoneType },
                    { "IDUser", AvalancheX.ApplicationContext.User.Identity.IDUser },
                }, -1, true);
                MarkNew();
            }
        }
        #endregion

        #region Serialization

        private ContactPhone(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { /* required for serialization */ }

        #endregion
    }
}
