/*
 * Represents an editable customer contact built on Contact, holding person and company names,
 * identifiers and a read-only creation time. Setting FirstName or LastName recomputes the
 * inherited Name. New creates an object with a temporary ID from a decrementing counter, and Get
 * loads one by contact ID, either directly or through a completion callback. Server-side calls
 * skip the data portal and run Create or Fetch in place. Update saves through a stored procedure
 * and copies back the assigned ID and version; when reached through the data portal, it runs
 * inside a transaction.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
  [Serializable]
  [RunLocal()]
  public class ContactCustomer : Contact
  {
    private static IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => ((ContactCustomer)p).FirstName, BRATEREX.Library.Properties.Resources.ContactPerson_FirstName);
    public string FirstName
    {
      get { return base.ReadProperty<string>(FirstNameProperty); }
      set
      {
        base.SetProperty(FirstNameProperty, value);
        // Name is rebuilt after every change to either name part, so it follows the current
        // values.
        RebuildName();
      }
    }
    
    private static IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => ((ContactCustomer)p).LastName, BRATEREX.Library.Properties.Resources.ContactPerson_LastName);
    public string LastName
    {
      get { return base.ReadProperty<string>(LastNameProperty); }
      set
      {
        base.SetProperty(LastNameProperty, value);
        RebuildName();
      }
    }
    
    private static IPropertyInfo<string> CompanyNameProperty = RegisterProperty<string>(p => ((ContactCustomer)p).CompanyName, BRATEREX.Library.Properties.Resources.ContactCompany_Name);
    public string CompanyName
    {
      get { return base.ReadProperty<string>(CompanyNameProperty); }
      set { base.SetProperty(CompanyNameProperty, value); }
    }
    
    private static IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => ((ContactCustomer)p).NumID, BRATEREX.Library.Properties.Resources.ContactCompany_NumID);
    public string NumID
    {
      get { return base.ReadProperty<string>(NumIDProperty); }
      set { base.SetProperty(NumIDProperty, value); }
    }
    
    private static IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => ((ContactCustomer)p).NumTax, BRATEREX.Library.Properties.Resources.ContactCompany_NumTax);
    public string NumTax
    {
      get { return base.ReadProperty<string>(NumTaxProperty); }
      set { base.SetProperty(NumTaxProperty, value); }
    }
    
    private static IPropertyInfo<string> NumVATSKProperty = RegisterProperty<string>(p => ((ContactCustomer)p).NumVATSK, BRATEREX.Library.Properties.Resources.ContactCompany_NumVATSK);
    public string NumVATSK
    {
      get { return base.ReadProperty<string>(NumVATSKProperty); }
      set { base.SetProperty(NumVATSKProperty, value); }
    }
    
    /// <summary>
    /// This property has no public setter, is excluded from update via its metadata, and has status
    /// tracking turned off.
    /// </summary>
    private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => ((ContactCustomer)p).CreateTime, new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
    public DateTime CreateTime
    {
      get { return base.ReadProperty<DateTime>(CreateTimeProperty); }
    }
    
    /// <summary>
    /// Builds Name as last name, then first name. For example, "Novak" and "Jan" give "Novak Jan",
    /// and "Novak" with "" gives "Novak". A null FirstName is not equal to string.Empty, so the
    /// space is still added, and "Novak" with null gives "Novak ".
    /// </summary>
    private void RebuildName()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(LastName);
      stringBuilder.Append(FirstName == string.Empty ? string.Empty : " ");
      stringBuilder.Append(FirstName);

      Name = stringBuilder.ToString();
    }
    
    /// <summary>
    /// Base rules are added first. LastName is required, the three name fields are limited to 255
    /// characters, and the three identifiers to 50.
    /// </summary>
    protected override void AddBusinessRules()
    {
			base.AddBusinessRules();
      base.ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(LastNameProperty));
      base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(FirstNameProperty, 255));
      base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(LastNameProperty, 255));
      base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CompanyNameProperty, 255));
      base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NumIDProperty, 50));
      base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NumTaxProperty, 50));
      base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NumVATSKProperty, 50));
    }
    
    public static ContactCustomer New()
    {
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
	    {
	      ContactCustomer result = new ContactCustomer();
	      result.Create();
	      return result;
	    }
	  
      return DataPortal.Create<ContactCustomer>();
    }
    
    public static ContactCustomer Get(int idContact)
    {
      return Get(new Criteria(idContact));
    }

    /// <summary>
    /// Callback form: the result arrives through the completed handler, and there is no server
    /// shortcut here.
    /// </summary>
    public static void Get(EventHandler<DataPortalResult<ContactCustomer>> completed, int idContact)
    {
      DataPortal.BeginFetch<ContactCustomer>(new Criteria(idContact), completed);
    }

    private static ContactCustomer Get(Criteria criteria)
    {
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
	    {
	      ContactCustomer result = new ContactCustomer();
	      result.Fetch(criteria);
	      return result;
	    }
	  
      return DataPortal.Fetch<ContactCustomer>(criteria);
    }
    
    protected ContactCustomer() { /* Prevent direct creation */ }
    protected ContactCustomer(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { /* Allow creation by deserialization */ }
    protected virtual void Create()
    {
	    // Pre-decrements _lastNewIDContact and uses the result. If it starts at 0, successive new
	    // objects get -1, -2 and so on.
	    LoadProperty(Contact.IDContactProperty, --_lastNewIDContact);
			LoadProperty(Contact.IDObjectTypeProperty, (int)ObjectTypes.ContactCustomer);
			LoadProperty(Contact.IDStateProperty, (int)ContactStates.Registered);
      // Rules run right away, so a new object with no LastName is invalid from the start.
      this.ValidationRules.CheckRules();
    }
    protected virtual void Fetch(Criteria criteria)
    {
      base.Fetch("pContactCustomer_S", criteria, -1);
      this.MarkOld();
    }
    public override void Update()
    {
      // An unchanged object makes no database call.
      if (!this.IsDirty)
        return;
      // Version is mapped as int and sent as null when the field has no value yet, so the
      // procedure can return a new version through the same key.
      DataMap dm = new DataMap
      {
        { "IDUser", ApplicationContext.User.Identity.IDUser },
        { new AvalancheX.Data.DataMapping("Version", typeof(int)), FieldManager.FieldHasValue(VersionProperty) ? this.Version : (int?)null }
      };
      base.Update("pContactCustomer_IU", dm, -1, true);
      // For a new object, the ID the procedure placed in the map replaces the temporary one. This
      // check must come before MarkOld, which clears the new state.
      if (IsNew)
        LoadProperty(IDContactProperty, dm["IDContact"]);
      // The version is copied back only when the map holds an int after the call.
      if (dm["Version"] is int)
        LoadProperty(Contact.VersionProperty, (int)dm["Version"]);
      this.MarkOld();
    }
    
    protected override void DataPortalCreate(object criteria)
    { this.Create(); }
    
    protected override void DataPortalFetch(object criteria)
    { this.Fetch((Criteria)criteria); }
    
    protected override void DataPortalUpdate()
    {
      // The transaction completes only if Update returns normally; an exception leaves the scope
      // without Complete being called. A direct call to the public Update gets no transaction from
      // here.
      using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        this.Update();
        transaction.Complete();
      }
    }

  }
}
