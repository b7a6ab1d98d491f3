/*
 * Runs a person search for the partner selector and holds the matching rows. Three public entry
 * points pack the search values into the private Criteria: a callback one, a blocking one and a
 * Task one. Fetch copies the criteria into fields, builds a parameter map and checks it has enough
 * search values. Only then does it run the stored procedure, which adds one loaded
 * PartnerSelectorPerson per row, and append one new row that carries the search values. OnGetState
 * and OnSetState carry those search fields across serialization so the values survive a trip
 * between client and server.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using static AvalancheX.ApplicationContext;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class PartnerSelectorPersonCollection : BusinessListBase<PartnerSelectorPersonCollection, PartnerSelectorPerson>
    {
        /// <summary>
        /// Set only in Fetch from the criteria and exposed read-only through IDObjectType.
        /// </summary>
        private int _idObjectType;

        public int IDObjectType
        {
            get
            {
                return _idObjectType;
            }
        }


        /// <summary>
        /// The SelectionMode from the criteria, stored as its int value; it is saved and restored
        /// with the other search fields.
        /// </summary>
        private int _mode;

        /// <summary>
        /// The name and birth fields keep the search input so AddItem can copy it into the appended
        /// row.
        /// </summary>
        private string _firstName;

        private string _lastName;

        private int _bornDay;

        private int _bornMonth;

        private int _bornYear;

        /// <summary>
        /// Stays DateTime.MinValue unless all three birth parts are given and form a real date.
        /// </summary>
        private DateTime _bornDate;


        /// <summary>
        /// Builds the row through PartnerSelectorPerson.New, so it is new and reports ResultState
        /// None, fills it with the search values, and adds it at the end of the list.
        /// </summary>
        private PartnerSelectorPerson AddItem()
        {
            PartnerSelectorPerson selectorPerson = PartnerSelectorPerson.New();
            selectorPerson.FirstName = _firstName;
            selectorPerson.LastName = _lastName;
            selectorPerson.BornDate = _bornDate;
            selectorPerson.BornYear = _bornYear;
            selectorPerson.BornMonth = _bornMonth;
            selectorPerson.BornDay = _bornDay;
            Add(selectorPerson);
            return selectorPerson;
        }


        /// <summary>
        /// Non-blocking form: the result or error arrives through the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerSelectorPersonCollection>> callback, int idObjectType, PartnerSelector.SelectionMode mode, string firstName, string lastName, int bornDay, int bornMonth, int bornYear)
        {
            DataPortal.BeginFetch(new Criteria(idObjectType, mode, firstName, lastName, bornDay, bornMonth, bornYear), callback);
        }

        public static PartnerSelectorPersonCollection Get(int idObjectType, PartnerSelector.SelectionMode mode, string firstName, string lastName, int bornDay, int bornMonth, int bornYear)
        {
            return Get(new Criteria(idObjectType, mode, firstName, lastName, bornDay, bornMonth, bornYear));
        }

        /// <summary>
        /// On the server, Fetch runs directly on a new instance. Elsewhere the criteria go through
        /// DataPortal.Fetch.
        /// </summary>
        private static PartnerSelectorPersonCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ExecutionLocations.Server)
            {
                PartnerSelectorPersonCollection pc = new PartnerSelectorPersonCollection();
                pc.Fetch(criteria);
                return pc;
            }
            else
            {
                return DataPortal.Fetch<PartnerSelectorPersonCollection>(criteria);
            }
        }

        /// <summary>
        /// Task-based form built on the same criteria as the other two Get methods.
        /// </summary>
        public static Task<PartnerSelectorPersonCollection> GetAsync(int idObjectType, PartnerSelector.SelectionMode mode, string firstName, string lastName, int bornDay, int bornMonth, int bornYear)
        {
            return DataPortal.FetchAsync<PartnerSelectorPersonCollection>(new Criteria(idObjectType, mode, firstName, lastName, bornDay, bornMonth, bornYear));
        }


        private PartnerSelectorPersonCollection()
        {
        }
        private PartnerSelectorPersonCollection(SerializationInfo info, StreamingContext context)
    : base(info, context) { }


        /// <summary>
        /// Each field is written under its own name, and OnSetState reads back exactly these names,
        /// so a rename has to be made in both.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idObjectType", _idObjectType);
            info.AddValue("_mode", _mode);
            info.AddValue("_firstName", _firstName);
            info.AddValue("_lastName", _lastName);
            info.AddValue("_bornDay", _bornDay);
            info.AddValue("_bornMonth", _bornMonth);
            info.AddValue("_bornYear", _bornYear);
            info.AddValue("_bornDate", _bornDate);

        }

        /// <summary>
        /// Each field is read only if its name is present. An absent name leaves the default: 0,
        /// null or DateTime.MinValue.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            SerializationInfoExtensions.NameSet nameSet = info.GetNameSet();
            if (nameSet.Contains("_idObjectType"))
            {
                _idObjectType = info.GetValue<int>("_idObjectType");
            }
            if (nameSet.Contains("_mode"))
            {
                _mode = info.GetValue<int>("_mode");
            }
            if (nameSet.Contains("_firstName"))
            {
                _firstName = info.GetValue<string>("_firstName");
            }
            if (nameSet.Contains("_lastName"))
            {
                _lastName = info.GetValue<string>("_lastName");
            }
            if (nameSet.Contains("_bornDay"))
            {
                _bornDay = info.GetValue<int>("_bornDay");
            }
            if (nameSet.Contains("_bornMonth"))
            {
                _bornMonth = info.GetValue<int>("_bornMonth");
            }
            if (nameSet.Contains("_bornYear"))
            {
                _bornYear = info.GetValue<int>("_bornYear");
            }
            if (nameSet.Contains("_bornDate"))
            {
                _bornDate = info.GetValue<DateTime>("_bornDate");
            }

        }


        private void Fetch(Criteria criteria)
        {
            _idObjectType = criteria.IDObjectType;
            _mode = (int)criteria.Mode;
            _firstName = criteria.FirstName;
            _lastName = criteria.LastName;
            _bornDay = criteria.BornDay;
            _bornMonth = criteria.BornMonth;
            _bornYear = criteria.BornYear;
            // int.MinValue marks a birth date part as not given. A full date is built only when
            // all three parts are set and make a real date; day 31 in month 2 builds none.
            if (_bornDay != int.MinValue && _bornMonth != int.MinValue && _bornYear != int.MinValue)
            {
                // The parts are zero-padded to a yyyyMMdd string, so year 1990, month 2, day 5
                // gives "19900205". A year of 85 is padded to "0085" and read as that year. On
                // failure the out value is DateTime.MinValue.
                DateTime.TryParseExact($"{_bornYear:D4}{_bornMonth:D2}{_bornDay:D2}", "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _bornDate);
            }


            // IDOwner and IDObjectType are always added, so the map starts with 2 entries and each
            // search value adds more.
            DataMap map = new DataMap(6);
            map.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
            map.Add("IDObjectType", _idObjectType);
            if (!String.IsNullOrEmpty(_firstName))
            {
                map.Add("FirstName", _firstName);
            }
            if (!String.IsNullOrEmpty(_lastName))
            {
                map.Add("LastName", _lastName);
            }
            // A valid full date is sent whole. Otherwise day and month are sent on their own, for
            // example when the year is missing or when 31 and 2 fail to parse.
            if (_bornDate != DateTime.MinValue)
            {
                map.Add("BornDate", _bornDate);
            }
            else if (_bornDay != int.MinValue && _bornMonth != int.MinValue)
            {
                map.Add("BornDay", _bornDay);
                map.Add("BornMonth", _bornMonth);
            }

            // At least two search entries are needed on top of the two fixed ones. First and last
            // name gives 4 and runs. A valid date alone gives 3 and returns with an empty list.
            // Day and month alone give 4 and run.
            if (map.Count < 4)
            {
                return;
            }

            // Each result row is turned into a loaded PartnerSelectorPerson through its Get.
            base.Fetch("pPartnerSelectorPerson_S", map, pp => PartnerSelectorPerson.Get(pp), -1);

            // Runs after the loaded rows, so the search-value row is always last. The early return
            // above skips it, leaving the list empty.
            AddItem();
        }

        /// <summary>
        /// Casts the untyped criteria to the private Criteria type; any other type throws
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #region Criteria
        /// <summary>
        /// Carries the search values through the data portal. The setters are private, so the
        /// values are fixed once the constructor has run.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            public int IDObjectType
            {
                get
                {
                    return ReadProperty(IDObjectTypeProperty);
                }
                private set
                {
                    LoadProperty(IDObjectTypeProperty, value);
                }
            }

            private static IPropertyInfo<PartnerSelector.SelectionMode> ModeProperty = RegisterProperty<PartnerSelector.SelectionMode>(p => p.Mode);
            public PartnerSelector.SelectionMode Mode
            {
                get
                {
                    return ReadProperty(ModeProperty);
                }
                private set
                {
                    LoadProperty(ModeProperty, value);
                }
            }

            private static IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => p.FirstName);
            public string FirstName
            {
                get
                {
                    return ReadProperty(FirstNameProperty);
                }
                private set
                {
                    LoadProperty(FirstNameProperty, value);
                }
            }

            private static IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => p.LastName);
            public string LastName
            {
                get
                {
                    return ReadProperty(LastNameProperty);
                }
                private set
                {
                    LoadProperty(LastNameProperty, value);
                }
            }

            private static IPropertyInfo<int> BornDayProperty = RegisterProperty<int>(p => p.BornDay);
            public int BornDay
            {
                get
                {
                    return ReadProperty(BornDayProperty);
                }
                private set
                {
                    LoadProperty(BornDayProperty, value);
                }
            }

            private static IPropertyInfo<int> BornMonthProperty = RegisterProperty<int>(p => p.BornMonth);
            public int BornMonth
            {
                get
                {
                    return ReadProperty(BornMonthProperty);
                }
                private set
                {
                    LoadProperty(BornMonthProperty, value);
                }
            }

            private static IPropertyInfo<int> BornYearProperty = RegisterProperty<int>(p => p.BornYear);
            public int BornYear
            {
                get
                {
                    return ReadProperty(BornYearProperty);
                }
                private set
                {
                    LoadProperty(BornYearProperty, value);
                }
            }

            /// <summary>
            /// The birth parts are passed through unchanged, so int.MinValue still means "not
            /// given" when Fetch reads them.
            /// </summary>
            public Criteria(int idObjectType, PartnerSelector.SelectionMode mode, string firstName, string lastName, int bornDay, int bornMonth, int bornYear)
            {
                IDObjectType = idObjectType;
                Mode = mode;
                FirstName = firstName;
                LastName = lastName;
                BornDay = bornDay;
                BornMonth = bornMonth;
                BornYear = bornYear;
            }

            /// <summary>
            /// Lets the framework rebuild the criteria after it has been serialized.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }
        #endregion
    }
}
