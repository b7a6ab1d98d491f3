/*
 * Loads a list of partner entries for a dial code. PartnerAnonymous.Get wraps the code in a
 * Criteria and fetches it, running in-process when already on the server and going through the
 * DataPortal elsewhere. GetGetChildMethod hands the base list PartnerAnonymousEntry.Get as the
 * factory that builds one entry from one DataMap. Entries expose only getters, and GetNewEntry is
 * the path that adds a blank entry.
 */
#region Using

using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Resources;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

#endregion

namespace VELVITO.Library.Contact
{
  [Serializable]
  public class PartnerAnonymousEntry : DialEntryBase<PartnerAnonymousEntry>
  {
    #region Business properties and methods

    /// <summary>
    /// Every property of the entry follows this pattern: a static registration carrying
    /// Insert(false) and Update(false) metadata, and a getter with no setter. No code in this class
    /// writes these values, so an entry built by Get holds whatever the base type takes from the
    /// DataMap, and one built by New holds none.
    /// </summary>
    private static readonly IPropertyInfo<string> ContactTypeCodeProperty =
      RegisterProperty<string>(p => p.ContactTypeCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public string ContactTypeCode
    {
      get { return this.ReadProperty<string>(ContactTypeCodeProperty); }
    }
    private static readonly IPropertyInfo<int> IDCountryProperty =
      RegisterProperty<int>(p => p.IDCountry,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDCountry
    {
      get { return this.ReadProperty<int>(IDCountryProperty); }
    }
    private static readonly IPropertyInfo<int> IDPartnerProperty =
      RegisterProperty<int>(p => p.IDPartner,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDPartner
    {
      get { return this.ReadProperty<int>(IDPartnerProperty); }
    }
    private static readonly IPropertyInfo<int> IDCurrencyProperty =
      RegisterProperty<int>(p => p.IDCurrency,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDCurrency
    {
      get { return this.ReadProperty<int>(IDCurrencyProperty); }
    }
    private static readonly IPropertyInfo<int> IDPaymentTypeProperty =
      RegisterProperty<int>(p => p.IDPaymentType,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDPaymentType
    {
      get { return this.ReadProperty<int>(IDPaymentTypeProperty); }
    }
    private static readonly IPropertyInfo<bool> OneTimeDeliveryProperty =
      RegisterProperty<bool>(p => p.OneTimeDelivery,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public bool OneTimeDelivery
    {
      get { return this.ReadProperty<bool>(OneTimeDeliveryProperty); }
    }
    private static readonly IPropertyInfo<decimal> CreditProperty =
      RegisterProperty<decimal>(p => p.Credit,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public decimal Credit
    {
      get { return this.ReadProperty<decimal>(CreditProperty); }
    }
    private static readonly IPropertyInfo<int> IDPayTypeProperty =
      RegisterProperty<int>(p => p.IDPayType,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDPayType
    {
      get { return this.ReadProperty<int>(IDPayTypeProperty); }
    }
    private static readonly IPropertyInfo<int> IDCountryOwnerProperty =
      RegisterProperty<int>(p => p.IDCountryOwner,  new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDCountryOwner
    {
      get { return this.ReadProperty<int>(IDCountryOwnerProperty); }
    }

    #endregion

    #region Factory methods

    #region New
    /// <summary>
    /// Builds an entry without a DataMap; GetNewEntry uses it for blank rows.
    /// </summary>
    internal static PartnerAnonymousEntry New()
    {
      return new PartnerAnonymousEntry();
    }
    #endregion

    #region Get
    /// <summary>
    /// Matches Func&lt;DataMap, PartnerAnonymousEntry&gt;, so it can be returned as a method group
    /// by GetGetChildMethod.
    /// </summary>
    internal static PartnerAnonymousEntry Get(DataMap map)
    {
      return new PartnerAnonymousEntry(map);
    }
    #endregion

    #endregion

    #region Constructor

    /// <summary>
    /// Private constructors limit creation to the New and Get factories.
    /// </summary>
    private PartnerAnonymousEntry() { }
    private PartnerAnonymousEntry(DataMap map)
      : base(map)
    { }

    #endregion

    #region Serialization

    /// <summary>
    /// Used when an entry is rebuilt from serialized data, for example after a DataPortal round
    /// trip.
    /// </summary>
    private PartnerAnonymousEntry(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    #endregion
  }

  [Serializable]
  public class PartnerAnonymous : DialBase<PartnerAnonymous, PartnerAnonymousEntry>
  {
    #region Business properties and methods

    /// <summary>
    /// The new entry is added to this list before it is returned, so the caller receives an item
    /// that is already a member and need not add it again.
    /// </summary>
    public override IDialEntry GetNewEntry()
    {
      PartnerAnonymousEntry result = PartnerAnonymousEntry.New();
      this.Add(result);
      return result;
    }

    #endregion

    #region Factory methods

    /// <summary>
    /// Creates a new instance of this class. No data fetch will be executed.
    /// </summary>
    /// <param name="code">Dial code</param>
    public static PartnerAnonymous Get(string code)
    {
      // On the server the fetch runs directly on a new instance. Elsewhere the DataPortal performs
      // it and returns the filled list.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        PartnerAnonymous result = new PartnerAnonymous();
        result.Fetch(new Criteria(code));
        return result;
      }
      else
        return DataPortal.Fetch<PartnerAnonymous>(new Criteria(code));
    }

    #endregion

    #region Constructor

    private PartnerAnonymous() { }

    #endregion

    #region Serialization

    /// <summary>
    /// Rebuilds the list from serialized data when the DataPortal returns it to a client.
    /// </summary>
    private PartnerAnonymous(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    #endregion

    #region Data access

    /// <summary>
    /// The base list receives the per-row factory through this override rather than through a
    /// constructor argument.
    /// </summary>
    protected override Func<DataMap, PartnerAnonymousEntry> GetGetChildMethod()
    {
      return PartnerAnonymousEntry.Get;
    }

    #endregion
  }
}
