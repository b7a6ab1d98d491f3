/*
 * Provides a read-only view of a contact's company details, extending ContactInfo with four
 * identifier strings and a VAT-validity flag. Each identifier has a companion "Full" property that
 * prefixes the value with the property's friendly name, or yields an empty string when the value
 * is null or empty. Get and GetAsync build a Criteria from a contact ID and an optional validity
 * date. The synchronous Get fetches in place on the server and through the data portal elsewhere,
 * while GetAsync always uses the data portal. Fetch lets the base load its part first, then runs
 * this class's procedure and marks the object old.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;

namespace VELVITO.Library.Core
{
  [Serializable]
  public sealed class ContactCompanyInfo : ContactInfo
  {
    /// <summary>
    /// The resource text becomes the friendly name that NumIDFull uses as its label; the Insert and
    /// Update metadata are both set to false.
    /// </summary>
    private static IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => ((ContactCompanyInfo)p).NumID, BRATEREX.Library.Properties.Resources.ContactCompany_NumID, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public string NumID
    {
      get { return base.ReadProperty<string>(NumIDProperty); }
    }
    
    public string NumIDFull
    {
      get
      {
        // For example, NumID "12345" gives "<friendly name>: 12345", while null or "" gives
        // string.Empty, so callers can join these values without a stray label.
        if (!string.IsNullOrEmpty(NumID))
          return string.Format("{0}: {1}",
                               NumIDProperty.FriendlyName,
                               NumID);
        else
          return string.Empty;
      }
    }
    
    private static IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => ((ContactCompanyInfo)p).NumTax, BRATEREX.Library.Properties.Resources.ContactCompany_NumTax, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public string NumTax
    {
      get { return base.ReadProperty<string>(NumTaxProperty); }
    }
    
    public string NumTaxFull
    {
      get
      {
        if (!string.IsNullOrEmpty(NumTax))
          return string.Format("{0}: {1}",
                               NumTaxProperty.FriendlyName,
                               NumTax);
        else
          return string.Empty;
      }
    }
    
    private static IPropertyInfo<string> NumRegProperty = RegisterProperty<string>(p => ((ContactCompanyInfo)p).NumReg, BRATEREX.Library.Properties.Resources.ContactCompany_NumReg, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public string NumReg
    {
      get { return base.ReadProperty<string>(NumRegProperty); }
    }
    
    public string NumRegFull
    {
      get
      {
        if (!string.IsNullOrEmpty(NumReg))
          return string.Format("{0}: {1}",
                               NumRegProperty.FriendlyName,
                               NumReg);
        else
          return string.Empty;
      }
    }
    
    private static IPropertyInfo<string> NumVATSKProperty = RegisterProperty<string>(p => ((ContactCompanyInfo)p).NumVATSK, BRATEREX.Library.Properties.Resources.ContactCompany_NumVATSK, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public string NumVATSK
    {
      get { return base.ReadProperty<string>(NumVATSKProperty); }
    }
    
    public string NumVATSKFull
    {
      get
      {
        if (!string.IsNullOrEmpty(NumVATSK))
          return string.Format("{0}: {1}",
                               NumVATSKProperty.FriendlyName,
                               NumVATSK);
        else
          return string.Empty;
      }
    }
    
    /// <summary>
    /// Unlike the four identifiers, this one has no display-name resource, and LoadData never sets
    /// it.
    /// </summary>
    private static IPropertyInfo<bool> IsVATNumValidProperty = RegisterProperty<bool>(p => ((ContactCompanyInfo)p).IsVATNumValid, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public bool IsVATNumValid
    {
      get { return base.ReadProperty<bool>(IsVATNumValidProperty); }
    }
    
    /// <summary>
    /// Fills the object from supplied values instead of a database fetch, raising one change
    /// notification for each identifier set.
    /// </summary>
    public void LoadData(
      string name,
      string altName,
      string street,
      string houseNum,
      string city,
      string district,
      string zip,
      int idCountry,
      string numID,
      string numTax,
      string numReg,
      string numVATSK
    )
    {
      // The address fields and country go through the eight-argument LoadData first, and the
      // identifiers are loaded after it.
      LoadData(
        name,
        altName,
        street,
        houseNum,
        city,
        district,
        zip,
        idCountry
      );
      
      base.LoadProperty(NumIDProperty, numID);
      // Each identifier is loaded and then announced by name, so bound views pick up the new
      // value.
      OnPropertyChanged(NumIDProperty.Name);

      base.LoadProperty(NumTaxProperty, numTax);
      OnPropertyChanged(NumTaxProperty.Name);

      base.LoadProperty(NumRegProperty, numReg);
      OnPropertyChanged(NumRegProperty.Name);

      base.LoadProperty(NumVATSKProperty, numVATSK);
      OnPropertyChanged(NumVATSKProperty.Name);
    }
    
    public static ContactCompanyInfo Get(int idContact)
    {
      return Get(new Criteria(idContact));
    }

    public static ContactCompanyInfo Get(int idContact, DateTime validityDate)
    {
      return Get(new Criteria(idContact, validityDate));
    }

    private static ContactCompanyInfo Get(Criteria criteria)
    {
      // On the server the object is built and fetched directly, with no data portal round trip.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
	    {
	      ContactCompanyInfo result = new ContactCompanyInfo();
	      result.Fetch(criteria);
	      return result;
	    }
	  
      return DataPortal.Fetch<ContactCompanyInfo>(criteria);
    }
    
    public static Task<ContactCompanyInfo> GetAsync(int idContact)
    {
      return GetAsync(new Criteria(idContact));
    }
    
    public static Task<ContactCompanyInfo> GetAsync(int idContact, DateTime validityDate)
    {
      return GetAsync(new Criteria(idContact, validityDate));
    }
    
    /// <summary>
    /// Unlike the synchronous Get, this does not check the execution location and always goes
    /// through DataPortal.FetchAsync.
    /// </summary>
    private static Task<ContactCompanyInfo> GetAsync(Criteria criteria)
    {
      return DataPortal.FetchAsync<ContactCompanyInfo>(criteria);
    }
    
    private ContactCompanyInfo() { /* Prevent direct creation */ }
    private ContactCompanyInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { /* Allow creation by deserialization */ }
    protected override void Fetch(Criteria criteria)
    {
      // The base part is loaded before this class's procedure runs.
      base.Fetch(criteria);
      DataMap dm = new DataMap
      {
        { "IDContact", criteria.IDContact }
      };
      // A ValidityDate of DateTime.MinValue counts as absent; the parameter is then left out of
      // the map, so the procedure receives only IDContact.
      if (criteria.ValidityDate != DateTime.MinValue)
        dm.Add("ValidityDate", criteria.ValidityDate);
      Fetch("pContactCompanyInfo_S", dm, -1);
      // Marks the object as loaded from storage rather than new.
      this.MarkOld();
    }

    /// <summary>
    /// Data portal fetch entry point; it calls the same Fetch that the server branch of Get uses.
    /// </summary>
    private void DataPortal_Fetch(Criteria criteria)
    { this.Fetch(criteria); }
  }
}
