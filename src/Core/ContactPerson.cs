/*
 * Defines the person-specific fields of a contact and keeps derived values in step with them.
 * Every field is registered with a resource label and a LogHistory tag, and its setter goes
 * through SetProperty, so each change reaches OnPropertyChanged. That handler rebuilds the display
 * Name from the name parts and sets the gender from the last name. It also keeps BornDate and the
 * separate BornYear, BornMonth and BornDay values in sync in both directions, guarded by the
 * validation rules added in AddBusinessRules. The factory methods create or fetch the object
 * directly when running on the server and go through DataPortal otherwise.
 */
using System;
using System.Text;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Validation;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
	using Properties = BRATEREX.Library.Properties;

	[Serializable()]
    [RunLocal]
	public partial class ContactPerson : Contact
    {
		#region Business Properties

		/// <summary>
		/// The lambda names the property for registration, and the resource string supplies its
		/// display label; the other fields below follow the same pattern.
		/// </summary>
		private static IPropertyInfo<string> PrefixProperty = RegisterProperty<String>(p => ((ContactPerson)p).Prefix, Properties.Resources.ContactPerson_Prefix,
			new LogHistory("CONTACTPERSON.PREFIX"));

		/// <summary>
		/// Maintains metadata about <see cref="Prefix"/> property.
		/// </summary>
		public string Prefix
		{
			get { return ReadProperty<String>(PrefixProperty); }
			// Going through SetProperty rather than LoadProperty raises a change for "Prefix",
			// which makes OnPropertyChanged rebuild Name.
			set { SetProperty<String>(PrefixProperty, value); }
		}

		private static IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => ((ContactPerson)p).FirstName, Properties.Resources.ContactPerson_FirstName,
			new LogHistory("CONTACTPERSON.FIRSTNAME"));

		/// <summary>
		/// Maintains metadata about <see cref="FirstName"/> property.
		/// </summary>
		public string FirstName
		{
			get { return ReadProperty<string>(FirstNameProperty); }
			set { SetProperty<string>(FirstNameProperty, value); }
		}

		private static IPropertyInfo<string> MiddleNameProperty = RegisterProperty<string>(p => ((ContactPerson)p).MiddleName, Properties.Resources.ContactPerson_MiddleName,
			new LogHistory("CONTACTPERSON.MIDDLENAME"));

		/// <summary>
		/// Maintains metadata about <see cref="MiddleName"/> property.
		/// </summary>
		public string MiddleName
		{
			get { return ReadProperty<string>(MiddleNameProperty); }
			set { SetProperty<string>(MiddleNameProperty, value); }
		}

		private static IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => ((ContactPerson)p).LastName, Properties.Resources.ContactPerson_LastName,
			new LogHistory("CONTACTPERSON.LASTNAME"));

		/// <summary>
		/// Maintains metadata about <see cref="LastName"/> property.
		/// </summary>
		public string LastName
		{
			get { return ReadProperty<string>(LastNameProperty); }
			set { SetProperty<string>(LastNameProperty, value); }
		}

		private static IPropertyInfo<string> SuffixProperty = RegisterProperty<string>(p => ((ContactPerson)p).Suffix, Properties.Resources.ContactPerson_Suffix,
			new LogHistory("CONTACTPERSON.SUFFIX"));

		/// <summary>
		/// Maintains metadata about <see cref="Suffix"/> property.
		/// </summary>
		public string Suffix
		{
			get { return ReadProperty<string>(SuffixProperty); }
			set { SetProperty<string>(SuffixProperty, value); }
		}

		/// <summary>
		/// When not null or empty, it is appended to the rebuilt Name in parentheses after all
		/// other parts.
		/// </summary>
		private static IPropertyInfo<string> BornNameProperty = RegisterProperty<string>(p => ((ContactPerson)p).BornName, Properties.Resources.ContactPerson_BornName,
			new LogHistory("CONTACTPERSON.BORNNAME"));

		public string BornName
		{
			get { return ReadProperty<string>(BornNameProperty); }
			set { SetProperty<string>(BornNameProperty, value); }
		}

		/// <summary>
		/// DateTime.MinValue stands for "no birth date"; a real value is split into BornYear,
		/// BornMonth and BornDay by GetBornDate.
		/// </summary>
		private static IPropertyInfo<System.DateTime> BornDateProperty = RegisterProperty<System.DateTime>(p => ((ContactPerson)p).BornDate, Properties.Resources.ContactPerson_BornDate,
			new LogHistory("CONTACTPERSON.BORNDATE"));

		/// <summary>
		/// Maintains metadata about <see cref="BornDate"/> property.
		/// </summary>
		public System.DateTime BornDate
		{
			get { return ReadProperty<System.DateTime>(BornDateProperty); }
			set { SetProperty<System.DateTime>(BornDateProperty, value); }
		}

		private static IPropertyInfo<string> BornNumberProperty = RegisterProperty<string>(p => ((ContactPerson)p).BornNumber, Properties.Resources.ContactPerson_BornNumber,
			new LogHistory("CONTACTPERSON.BORNNUMBER"));

		/// <summary>
		/// Maintains metadata about <see cref="BornNumber"/> property.
		/// </summary>
		public string BornNumber
		{
			get { return ReadProperty<string>(BornNumberProperty); }
			set { SetProperty<string>(BornNumberProperty, value); }
		}


		/// <summary>
		/// Filled automatically whenever LastName changes, so a value set by hand is overwritten on
		/// the next last-name edit.
		/// </summary>
		private static IPropertyInfo<int> IDGenderTypeProperty = RegisterProperty<int>(p => ((ContactPerson)p).IDGenderType, Properties.Resources.ContactPerson_IDGenderType,
			new LogHistory("CONTACTPERSON.IDGENDER"));

		/// <summary>
		/// Maintains metadata about <see cref="IDGenderType"/> property.
		/// </summary>
		public int IDGenderType
		{
			get { return ReadProperty<int>(IDGenderTypeProperty); }
			set { SetProperty<int>(IDGenderTypeProperty, value); }
		}

		private static IPropertyInfo<string> IdentificationCardNumberProperty = RegisterProperty<string>(p => ((ContactPerson)p).IdentificationCardNumber, Properties.Resources.ContactPerson_IdentificationCardNumber,
			new LogHistory("CONTACTPERSON.IDCARDNUMBER"));

		/// <summary>
		/// Maintains metadata about <see cref="IdentificationCardNumber"/> property.
		/// </summary>
		public string IdentificationCardNumber
		{
			get { return ReadProperty<string>(IdentificationCardNumberProperty); }
			set { SetProperty<string>(IdentificationCardNumberProperty, value); }
		}

		private static IPropertyInfo<string> PassportNumberProperty = RegisterProperty<string>(p => ((ContactPerson)p).PassportNumber, Properties.Resources.ContactPerson_PassportNumber,
			new LogHistory("CONTACTPERSON.PASSPORTNUMBER"));

		/// <summary>
		/// Maintains metadata about <see cref="PassportNumber"/> property.
		/// </summary>
		public string PassportNumber
		{
			get { return ReadProperty<string>(PassportNumberProperty); }
			set { SetProperty<string>(PassportNumberProperty, value); }
		}

		private static IPropertyInfo<string> DrivingLicenceNumberProperty = RegisterProperty<string>(p => ((ContactPerson)p).DrivingLicenceNumber, Properties.Resources.ContactPerson_DrivingLicenceNumber,
			new LogHistory("CONTACTPERSON.DRIVINGLICNUMBER"));

		/// <summary>
		/// Maintains metadata about <see cref="DrivingLicenceNumber"/> property.
		/// </summary>
		public string DrivingLicenceNumber
		{
			get { return ReadProperty<string>(DrivingLicenceNumberProperty); }
			set { SetProperty<string>(DrivingLicenceNumberProperty, value); }
		}

		/// <summary>
		/// int.MinValue marks the part as not entered, and every date check below tests for it;
		/// BornMonth and BornDay use the same marker.
		/// </summary>
		private static IPropertyInfo<int> BornYearProperty = RegisterProperty<int>(p => ((ContactPerson)p).BornYear, Properties.Resources.ContactPerson_BornYear,
			new LogHistory("CONTACTPERSON.BORNYEAR"));

		public int BornYear
		{
			get { return ReadProperty<int>(BornYearProperty); }
			set { SetProperty<int>(BornYearProperty, value); }
		}

		private static IPropertyInfo<int> BornMonthProperty = RegisterProperty<int>(p => ((ContactPerson)p).BornMonth, Properties.Resources.ContactPerson_BornMonth,
			new LogHistory("CONTACTPERSON.BORNMONTH"));

		public int BornMonth
		{
			get { return ReadProperty<int>(BornMonthProperty); }
			set { SetProperty<int>(BornMonthProperty, value); }
		}

		private static IPropertyInfo<int> BornDayProperty = RegisterProperty<int>(p => ((ContactPerson)p).BornDay, Properties.Resources.ContactPerson_BornDay,
			new LogHistory("CONTACTPERSON.BORNDAY"));

		public int BornDay
		{
			get { return ReadProperty<int>(BornDayProperty); }
			set { SetProperty<int>(BornDayProperty, value); }
		}

		#endregion

		/// <summary>
		/// Dispatches on the changed property's name, and one change can match more than one
		/// branch: LastName both rebuilds Name and resets the gender.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == "Prefix" ||
				propertyName == "FirstName" ||
				propertyName == "MiddleName" ||
				propertyName == "LastName" ||
				propertyName == "Suffix" ||
				propertyName == "BornName")
			{
				RebuildName();
			}

			if (propertyName == "LastName")
				SetGenderByLastName();

			if (propertyName == "BornYear" ||
				propertyName == "BornMonth" ||
				propertyName == "BornDay")
			{
				SetBornDate();
				// Raises notifications for the two parts that did not change, since a new birth
				// date can change their displayed state too. Calling base directly avoids
				// re-entering this override and running SetBornDate again.
				if (propertyName != "BornYear") base.OnPropertyChanged("BornYear");
				if (propertyName != "BornMonth") base.OnPropertyChanged("BornMonth");
				if (propertyName != "BornDay") base.OnPropertyChanged("BornDay");
			}

			// A direct BornDate change is copied into the three parts with LoadProperty, not their
			// setters, so the branch above is not re-entered.
			if (propertyName == "BornDate")
				GetBornDate();
		}

		/// <summary>
		/// A last name ending in "á" yields 2, any other non-empty name yields 1, and a null or
		/// empty name resets the gender to int.MinValue.
		/// </summary>
		private void SetGenderByLastName()
		{
			if (string.IsNullOrEmpty(LastName))
				SetProperty(IDGenderTypeProperty, int.MinValue);
			else if (LastName.Substring(LastName.Length - 1) == "á")
				SetProperty(IDGenderTypeProperty, 2);
			else
				SetProperty(IDGenderTypeProperty, 1);
		}

		/// <summary>
		/// Builds "Last Middle First, Prefix, Suffix (BornName)", where each separator is written
		/// only when the part after it is not the empty string. For example, last name L, first
		/// name F and prefix P with the other parts empty give "L F, P".
		/// </summary>
		private void RebuildName()
		{
			var value = new StringBuilder();

			value.Append(LastName);
			value.Append(MiddleName == string.Empty ? string.Empty : " ");
			value.Append(MiddleName);
			value.Append(FirstName == string.Empty ? string.Empty : " ");
			value.Append(FirstName);
			value.Append(Prefix == string.Empty ? string.Empty : ", ");
			value.Append(Prefix);
			value.Append(Suffix == string.Empty ? string.Empty : ", ");
			value.Append(Suffix);

			if (!string.IsNullOrEmpty(BornName))
			{
				value.Append(" (");
				value.Append(BornName);
				value.Append(")");
			}

			// Name belongs to the Contact base, so the composed text is what the base type
			// exposes.
			Name = value.ToString();
		}

		/// <summary>
		/// Called after a database fetch and after any BornDate change. An unset date leaves the
		/// three parts as they are instead of clearing them.
		/// </summary>
		private void GetBornDate()
		{
			if (BornDate != DateTime.MinValue)
			{
		 		LoadProperty(BornYearProperty, BornDate.Year);
				LoadProperty(BornMonthProperty, BornDate.Month);
				LoadProperty(BornDayProperty, BornDate.Day);
			}
		}

		/// <summary>
		/// Two-digit years are widened to the nearest year that is not in the future. For example,
		/// 99 becomes 1999 unless 2099 is no later than the current CEST year. Because BornYear is
		/// set through its setter, this method re-enters once with the widened year before
		/// continuing.
		/// </summary>
		private void SetBornDate()
		{
			var correctDate = true;

			if (BornYear < 100 && BornYear != int.MinValue)
			{
				if (BornYear + 2000 > AvalancheX.Components.DateTimeSupport.CESTToday.Year)
					BornYear = 1900 + BornYear;
				else
					BornYear = 2000 + BornYear;
			}

			// Any broken rule on the three parts blocks building the date. This keeps impossible
			// combinations, such as day 31 in a 30-day month, away from the DateTime constructor,
			// which would throw.
			foreach (var brokenRule in ValidationRules.GetBrokenRules())
			{
				if (brokenRule.Property == "BornYear" ||
					brokenRule.Property == "BornMonth" ||
					brokenRule.Property == "BornDay")
				{
					correctDate = false;
					break;
				}
			}

			// Setting BornDate fires its own change, which calls GetBornDate and reloads the parts
			// from the new date.
			if (BornYear != int.MinValue && BornMonth != int.MinValue && BornDay != int.MinValue && correctDate)
				BornDate = new DateTime(BornYear, BornMonth, BornDay);
			else
				BornDate = DateTime.MinValue;
		}

		/// <summary>
		/// Adds the LastName requirement and maximum lengths, then the birth number format and the
		/// rules for the split birth date.
		/// </summary>
		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();
			ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(LastNameProperty));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PrefixProperty, 50));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(FirstNameProperty, 200));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(MiddleNameProperty, 200));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(LastNameProperty, 200));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(SuffixProperty, 50));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(BornNameProperty, 200));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(BornNumberProperty, 50));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(IdentificationCardNumberProperty, 50));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PassportNumberProperty, 50));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DrivingLicenceNumberProperty, 50));

			// Requires six digits, one slash, then three or four digits (e.g. "123456/7890"). A
			// null value passes.
			ValidationRules.AddRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs(BornNumberProperty, @"^\d{6}/{1}\d{3,4}$",
				CommonRules.RegExRuleArgs.NullResultOptions.Success));

			// Each date rule is attached to all three parts so that a failure is reported on
			// whichever field the user edits; the completeness check uses priority 0 and the
			// validity check priority 1.
			ValidationRules.AddRule(IntDateValueRequired, new RuleArgs(BornYearProperty), 0);
			ValidationRules.AddRule(IntDateValueRequired, new RuleArgs(BornMonthProperty), 0);
			ValidationRules.AddRule(IntDateValueRequired, new RuleArgs(BornDayProperty), 0);
			ValidationRules.AddRule(BornDateIsValid, new RuleArgs(BornYearProperty), 1);
			ValidationRules.AddRule(BornDateIsValid, new RuleArgs(BornMonthProperty), 1);
			ValidationRules.AddRule(BornDateIsValid, new RuleArgs(BornDayProperty), 1);

			// Changing BornYear rechecks the month and day, and changing BornMonth rechecks the
			// day. This way, day 29 is flagged again when the month becomes February of a non-leap
			// year.
			ValidationRules.AddDependentProperty(BornYearProperty, BornDayProperty, true);
			ValidationRules.AddDependentProperty(BornYearProperty, BornMonthProperty, true);
			ValidationRules.AddDependentProperty(BornMonthProperty, BornDayProperty, true);
		}

		/// <summary>
		/// A year after the current CEST year fails at once, even when month or day is unset.
		/// Otherwise, an incomplete date passes here and is left to IntDateValueRequired.
		/// </summary>
		private static RuleResult BornDateIsValid(object target, RuleArgs e)
		{
			// Assumes the rule only runs against ContactPerson instances, since root is
			// dereferenced without a null check.
			var root = target as ContactPerson;

			if (root.BornYear > AvalancheX.Components.DateTimeSupport.CESTToday.Year)
				return RuleResult.Failure(Properties.Resources.ContactPerson_BornDateValidation);

			if (root.BornYear == int.MinValue ||
				root.BornMonth == int.MinValue ||
				root.BornDay == int.MinValue)
				return RuleResult.Success;

			// The && chain checks the month range before DateTime.DaysInMonth is evaluated,
			// because DaysInMonth throws for months outside 1–12. For February 29 in a non-leap
			// year, it returns 28, which is less than 29, so the wrong-format failure is returned.
			if (root.BornYear > 1800 && root.BornMonth > 0 && root.BornMonth < 13 && root.BornDay > 0 && root.BornDay < 32 &&
				DateTime.DaysInMonth(root.BornYear, root.BornMonth) >= root.BornDay)
			{
				// A valid date later than today's CEST date is rejected with the same message as a
				// future year.
				if (DateTime.Compare(new DateTime(root.BornYear, root.BornMonth, root.BornDay), AvalancheX.Components.DateTimeSupport.CESTToday) > 0)
					return RuleResult.Failure(Properties.Resources.ContactPerson_BornDateValidation);
				else
					return RuleResult.Success;
			}
			else
			{
				return RuleResult.Failure(Properties.Resources.ContactPerson_BornDateWrongFormat);
			}
		}

		/// <summary>
		/// Accepts only three shapes: nothing entered, day and month without a year, or all three
		/// parts. A year alone, or a year and month without a day, fails with the wrong-format
		/// message.
		/// </summary>
		private static RuleResult IntDateValueRequired(object target, RuleArgs e)
		{
			var root = target as ContactPerson;

			if (root.BornDay == int.MinValue && root.BornMonth == int.MinValue && root.BornYear == int.MinValue)
				return RuleResult.Success;

			if (root.BornYear == int.MinValue && root.BornDay != int.MinValue && root.BornMonth != int.MinValue)
				return RuleResult.Success;

			if (root.BornYear != int.MinValue && root.BornDay != int.MinValue && root.BornMonth != int.MinValue)
				return RuleResult.Success;

			return RuleResult.Failure(Properties.Resources.ContactPerson_BornDateWrongFormat);
		}

		/// <summary>
		/// Uses the bare constructor and skips Create, so no temporary ID, object type or state is
		/// loaded and no rules are checked.
		/// </summary>
		public static ContactPerson Empty()
		{
		    return new ContactPerson();
		}

		#region Factory Methods

		/// <summary>
		/// Factory method. Creates a new <see cref="ContactPerson" /> object.
		/// </summary>
		/// <returns>A reference to the created <see cref="ContactPerson" />.</returns>
		public static ContactPerson New()
		{
			// On the server, the object is built and initialised in-process by Create, which
			// assigns the next negative temporary ID and runs the rules. Elsewhere,
			// DataPortal.Create reaches the same Create through DataPortalCreate.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var contactPerson = new ContactPerson();
				contactPerson.Create();
				return contactPerson;
			}
		    return DataPortal.Create<ContactPerson>();
		}

		/// <summary>
		///  Factory method. Loads a <see cref="ContactPerson" /> object of the specified property.
		/// </summary>
		/// <param name="idContact">ID of Contact.</param>
		public static ContactPerson Get(int idContact)
		{
            // Wraps the ID in a Criteria, the single key the fetch path accepts.
            return Get(new Criteria(idContact));
		}

		/// <summary>
		///  Factory method. Asynchronously creates a <see cref="ContactPerson" /> object of the specified property.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<ContactPerson>> completed, int idContact)
		{
            // Callback form of the fetch: the result or error arrives in completed, and this
            // method returns before the load finishes.
            DataPortal.BeginFetch<ContactPerson>(new Criteria(idContact), completed);
		}

		/// <summary>
		/// Mirrors New: it fetches in-process on the server and through DataPortal.Fetch elsewhere.
		/// Both paths end in Fetch, which loads the record, splits the birth date and marks the
		/// object as not new.
		/// </summary>
		private static ContactPerson Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var contactPerson = new ContactPerson();
				contactPerson.Fetch(criteria);
				return contactPerson;
			}
			return DataPortal.Fetch<ContactPerson>(criteria);
		}

		/// <summary>
		///  Factory method. Asynchronously creates a <see cref="ContactPerson" /> object of the specified property.
		/// </summary>
		/// <param name="idContact">ID of Contact.</param>
		public static System.Threading.Tasks.Task<ContactPerson> GetAsync(int idContact)
		{
            // Unlike Get(int), this always goes through DataPortal, even when already running on
            // the server.
            return DataPortal.FetchAsync<ContactPerson>(new Criteria(idContact));
		}

		#endregion
	}
}
