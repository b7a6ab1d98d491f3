#region Using

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Resources;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;

#endregion

namespace VELVITO.Library.Contact
{
  /// <summary>
  /// This class provides the collection management of <see cref="Partner"/> objects
  /// </summary>
  /// <remarks>
  /// <para>
  /// Use <see cref="Get"/> to fetch a Collection of Partner objects
  /// </para>
  /// </remarks>
  [Serializable]
  public sealed class PartnerCollection : BusinessListBase<PartnerCollection, Partner>, ILogChange
  {
    #region Business properties

    /// <summary>
    /// int.MinValue marks an unset identifier throughout these classes; it is replaced by the
    /// criteria value when the collection is created or fetched.
    /// </summary>
    private int _idContact = int.MinValue;
    private int _idObjectType = int.MinValue;
    private bool _roleRequired;

    /// <summary>
    /// Setting a different contact pushes the new value down to every loaded partner, so children
    /// never keep the old contact; setting the same value leaves children untouched.
    /// </summary>
    public int IDContact
    {
      get { return this._idContact; }
      set
      {
        if (!this._idContact.Equals(value))
        {
          this._idContact = value;
          foreach (Partner item in this)
            item.IDContact = this._idContact;
        }
      }
    }

    /// <summary>
    /// Read-only from outside; it is taken from the criteria on create or fetch and kept across
    /// serialization.
    /// </summary>
    public bool RoleRequired
    {
      get { return this._roleRequired; }
    }

    #endregion

    #region Constructor

    private PartnerCollection() { }

    #endregion

    #region Serialization

    /// <summary>
    /// Serialize this instance to <paramref name="info"/>
    /// </summary>
    /// <param name="info"><see cref="SerializationInfo"/></param>
    protected override void OnGetState(SerializationInfo info)
    {
      base.OnGetState(info);
      // The keys written here must match those read in OnSetState, otherwise the contact, object
      // type and role flag are lost when the collection crosses the data portal.
      info.AddValue("_idContact", this._idContact);
      info.AddValue("_idObjectType", this._idObjectType);

      info.AddValue("_roleRequired", this._roleRequired);
    }
    /// <summary>
    /// Deserialize this instance from <paramref name="info"/>
    /// </summary>
    /// <param name="info"><see cref="SerializationInfo"/></param>
    protected override void OnSetState(SerializationInfo info)
    {
      base.OnSetState(info);
      this._idContact = info.GetValue<int>("_idContact");
      this._idObjectType = info.GetValue<int>("_idObjectType");
      this._roleRequired = info.GetValue<bool>("_roleRequired");
    }
    /// <summary>
    /// Deserialize a new instance of <see cref="PartnerCollection"/>.
    /// </summary>
    /// <param name="info">SerializationInfo</param>
    /// <param name="context">StreamingContext</param>
    private PartnerCollection(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    #endregion

    #region ILogChange implementation

    /// <summary>
    /// Gets the serialized type of the LogType enumeration associated with LoggingObjectCollection.
    /// </summary>
    public LogType LogType
    {
      get { return LogType.Partner; }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Only runs when a role is required; it re-evaluates the selection rule on every partner, so a
    /// change on one child can make the others valid or invalid again.
    /// </summary>
    private void CheckRoleRequired()
    {
      if (this._roleRequired)
      {
        foreach (Partner item in this)
        {
          item.CheckRules(Partner.SelectedProperty.Name);
        }
      }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Re-checks the role rules when the selection of a child changes.
    /// </summary>
    /// <param name="e"><see cref="ChildChangedEventArgs"/></param>
    protected override void OnChildChanged(ChildChangedEventArgs e)
    {
      base.OnChildChanged(e);
      // Only a change of the selection property triggers the re-check, so edits to other partner
      // fields do not re-run the rule on the whole list.
      if (e.PropertyChangedArgs.PropertyName.Equals(Partner.SelectedProperty.Name))
        this.CheckRoleRequired();
    }

    #endregion

    #region Data access

    /// <summary>
    /// New children are built from the same stored procedure rows as a fetch, only through
    /// Partner.New instead of Partner.Get.
    /// </summary>
    private void Create(Criteria criteria)
    {
      this.FetchCore(criteria, Partner.New);
      // Rules are checked after the children are loaded, because checking an empty list would flag
      // nothing.
      this.CheckRoleRequired();
    }

    private void Fetch(Criteria criteria)
    {
      this.FetchCore(criteria, Partner.Get);
      this.CheckRoleRequired();
    }

    /// <summary>
    /// The three fields are stored before the query so the collection keeps the criteria even when
    /// the procedure returns no rows.
    /// </summary>
    private void FetchCore(Criteria criteria, Func<DataMap, Partner> getChild)
    {
      this._idContact = criteria.IDContact;
      this._idObjectType = criteria.IDObjectType;
      this._roleRequired = criteria.RoleRequired;

      // An owner of int.MinValue means no owner was passed, so the current user's owner is used;
      // for example Get(5, 2) queries with the signed-in user's owner. Currency, payment type and
      // pay type from the criteria are not sent to the procedure.
      DataMap map = new DataMap(3)
      {
        {"IDContact", this._idContact},
        {"IDObjectType", this._idObjectType},
        {"IDOwner", criteria.IDOwner.Equals(int.MinValue) ? ApplicationContext.User.Identity.IDOwner : criteria.IDOwner}
      };
      this.Fetch("pPartner_S", map, getChild);
    }

    /// <summary>
    /// Updates this instance into default storage.
    /// </summary>
    public void Update()
    {
      // Collection change notifications are batched while each partner saves itself, so the list
      // raises no change event per item during the save.
      using (this.CollectionChangedBatch(false))
      {
        foreach (Partner item in this)
          item.Update();
      }
    }

    #endregion

    #region DataPortal overrides

    /// <summary>
    /// Creates a new instance of this class with data from the <paramref name="criteria"/>.
    /// </summary>
    /// <param name="criteria">Criteria object with search parameters</param>
    protected override void DataPortalCreate(object criteria)
    {
      this.Create((Criteria)criteria);
    }
    /// <summary>
    /// Creates an instance with data from the <paramref name="criteria"/>.
    /// </summary>
    /// <param name="criteria">Criteria object with search parameters</param>
    protected override void DataPortalFetch(object criteria)
    {
      this.Fetch((Criteria)criteria);
    }

    /// <exclude/>
    protected override void DataPortalUpdate()
    {
      // All partners are saved in one transaction; if any Update throws, Complete is skipped and
      // none of the saves are kept.
      using (ITransactionScope ts = ServiceProvider
        .GetService<ITransactionScopeFactory>()
        .Create())
      {
        this.Update();
        ts.Complete();
      }
    }

    #endregion

    #region Static methods

    /// <summary>
    /// Creates a new instance of this class. No data fetch will be executed.
    /// </summary>
    public static PartnerCollection New(int idContact, int idObjectType, int idOwner = int.MinValue, int idCurrency = int.MinValue, int idPaymentType = int.MinValue, int idPayType = int.MinValue, bool roleRequired = false)
    {
      return New(new Criteria(idContact, idObjectType, idOwner, idCurrency, idPaymentType, idPayType, roleRequired));
    }
    /// <summary>
    /// Creates a new instance of this class with data from the <paramref name="criteria"/>.
    /// </summary>
    /// <param name="criteria">Criteria object with search parameters</param>
    private static PartnerCollection New(Criteria criteria)
    {
      // On the server the collection is built in place; elsewhere the request goes through the
      // data portal, which ends up in DataPortalCreate.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new PartnerCollection();
        result.Create(criteria);
        return result;
      }
      else
        return DataPortal.Create<PartnerCollection>(criteria);
    }

    /// <summary>
    /// Creates an instance with data from the criteria.
    /// </summary>
    /// <param name="idOwner">If int.MinValue current environment user is taken</param>
    public static PartnerCollection Get(int idContact, int idObjectType, int idOwner = int.MinValue, int idCurrency = int.MinValue, int idPaymentType = int.MinValue, int idPayType = int.MinValue, bool roleRequired = false)
    {
      return Get(new Criteria(idContact, idObjectType, idOwner, idCurrency, idPaymentType, idPayType, roleRequired));
    }
    /// <summary>
    /// Creates an instance with data from the <paramref name="criteria"/>.
    /// </summary>
    /// <param name="criteria">Criteria object with search parameters</param>
    private static PartnerCollection Get(Criteria criteria)
    {
      // Same split as New: a direct fetch on the server, or the data portal from a client, which
      // ends up in DataPortalFetch.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new PartnerCollection();
        result.Fetch(criteria);
        return result;
      }
      else
        return DataPortal.Fetch<PartnerCollection>(criteria);
    }

    /// <exclude />
    public static Task<PartnerCollection> GetAsync(int idContact, int idObjectType, int idOwner = int.MinValue, int idCurrency = int.MinValue, int idPaymentType = int.MinValue, int idPayType = int.MinValue, bool roleRequired = false)
    {
      // Always goes through the data portal, even when already running on the server.
      return DataPortal.FetchAsync<PartnerCollection>(new Criteria(idContact, idObjectType, idOwner, idCurrency, idPaymentType, idPayType, roleRequired));
    }

    #endregion

    #region Criteria

    /// <summary>
    /// Carries the load parameters through the data portal; the values are set once in the
    /// constructor and cannot be changed afterwards.
    /// </summary>
    [Serializable]
    private sealed class Criteria : CriteriaBase<Criteria>
    {
      private static readonly IPropertyInfo<int> IDContactProperty =
        RegisterProperty<int>(p => p.IDContact);
      public int IDContact
      {
        get { return this.ReadProperty<int>(IDContactProperty); }
        private set { this.LoadProperty<int>(IDContactProperty, value); }
      }
      private static readonly IPropertyInfo<int> IDObjectTypeProperty =
        RegisterProperty<int>(p => p.IDObjectType);
      public int IDObjectType
      {
        get { return this.ReadProperty<int>(IDObjectTypeProperty); }
        private set { this.LoadProperty<int>(IDObjectTypeProperty, value); }
      }
      private static readonly IPropertyInfo<int> IDOwnerProperty =
        RegisterProperty<int>(p => p.IDOwner);
      public int IDOwner
      {
        get { return this.ReadProperty<int>(IDOwnerProperty); }
        private set { this.LoadProperty<int>(IDOwnerProperty, value); }
      }
      private static readonly IPropertyInfo<int> IDCurrencyProperty =
        RegisterProperty<int>(p => p.IDCurrency);
      public int IDCurrency
      {
        get { return this.ReadProperty<int>(IDCurrencyProperty); }
        private set { this.LoadProperty<int>(IDCurrencyProperty, value); }
      }
      private static readonly IPropertyInfo<int> IDPaymentTypeProperty =
        RegisterProperty<int>(p => p.IDPaymentType);
      public int IDPaymentType
      {
        get { return this.ReadProperty<int>(IDPaymentTypeProperty); }
        private set { this.LoadProperty<int>(IDPaymentTypeProperty, value); }
      }
      private static readonly IPropertyInfo<int> IDPayTypeProperty =
        RegisterProperty<int>(p => p.IDPayType);
      public int IDPayType
      {
        get { return this.ReadProperty<int>(IDPayTypeProperty); }
        private set { this.LoadProperty<int>(IDPayTypeProperty, value); }
      }
      private static readonly IPropertyInfo<bool> RoleRequiredProperty =
        RegisterProperty<bool>(p => p.RoleRequired);
      public bool RoleRequired
      {
        get { return this.ReadProperty<bool>(RoleRequiredProperty); }
        private set { this.LoadProperty<bool>(RoleRequiredProperty, value); }
      }

      public Criteria(int idContact, int idObjectType, int idOwner, int idCurrency, int idPaymentType, int idPayType, bool roleRequired)
      {
        this.IDContact = idContact;
        this.IDObjectType = idObjectType;
        this.IDOwner = idOwner;
        this.IDCurrency = idCurrency;
        this.IDPaymentType = idPaymentType;
        this.IDPayType = idPayType;
        this.RoleRequired = roleRequired;
      }

      #region Serialization

      private Criteria(SerializationInfo info, StreamingContext context)
        : base(info, context)
      { }

      #endregion
    }
    #endregion
  }
}
