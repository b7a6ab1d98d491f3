/*
 * Runs the IPersister call pPartner_Exists to look up a partner, either by contact ID or by an
 * identity value of a given IdentityType, optionally limited by a list of partner role IDs. Each
 * public Execute or ExecuteAsync overload validates its key, fills a command object, runs it
 * in-process on the server or sends it through the DataPortal, then reads the outputs from the
 * resulting command. The private Execute builds the parameter map, always adds the current user's
 * owner ID, calls the persister and copies the returned IDContact, ContactName and IDPartner into
 * the command's properties.
 */
#region Using

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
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
  /// This class provides the data fetch of <see cref="Partner"/> object
  /// </summary>
  /// <remarks>
  /// <para>
  /// Use <see cref="Execute"/> to fetch a Partner object
  /// </para>
  /// </remarks>
  [Serializable]
  public sealed class PartnerExists : CommandBase<PartnerExists>
  {
    #region Business properties

    /// <summary>
    /// The private setters are reached only from the factory initializers and from the private
    /// Execute that stores the results.
    /// </summary>
    private static readonly IPropertyInfo<int> IDPartnerProperty =
      RegisterProperty<int>(p => p.IDPartner);
    public int IDPartner
    {
      get { return this.ReadProperty<int>(IDPartnerProperty); }
      private set { this.LoadProperty<int>(IDPartnerProperty, value); }
    }

    private static readonly IPropertyInfo<int> IDContactProperty =
      RegisterProperty<int>(p => p.IDContact);
    public int IDContact
    {
      get { return this.ReadProperty<int>(IDContactProperty); }
      private set { this.LoadProperty<int>(IDContactProperty, value); }
    }

    private static readonly IPropertyInfo<IdentityType> IdentityTypeProperty =
      RegisterProperty<IdentityType>(p => p.IdentityType);
    public IdentityType IdentityType
    {
      get { return this.ReadProperty<IdentityType>(IdentityTypeProperty); }
      private set { this.LoadProperty<IdentityType>(IdentityTypeProperty, value); }
    }

    private static readonly IPropertyInfo<string> IdentityProperty =
      RegisterProperty<string>(p => p.Identity);
    public string Identity
    {
      get { return this.ReadProperty<string>(IdentityProperty); }
      private set { this.LoadProperty<string>(IdentityProperty, value); }
    }

    private static readonly IPropertyInfo<string> ContactNameProperty =
      RegisterProperty<string>(p => p.ContactName);
    public string ContactName
    {
      get { return this.ReadProperty<string>(ContactNameProperty); }
      private set { this.LoadProperty<string>(ContactNameProperty, value); }
    }

    private static readonly IPropertyInfo<int[]> IDPartnerRoleListProperty
      = RegisterProperty<int[]>(p => p.IDPartnerRoleList);
    /// <summary>
    /// Gets or sets IDPartnerRoleList
    /// </summary>
    /// <value>List of partner role identifiers</value>
    public int[] IDPartnerRoleList
    {
      get { return this.ReadProperty<int[]>(IDPartnerRoleListProperty); }
      private set { this.LoadProperty<int[]>(IDPartnerRoleListProperty, value); }
    }

    #endregion

    #region Factory methods

    /// <summary>
    /// A null or empty identity is rejected before any data access. The identity path is the only
    /// one that fills IDContact and ContactName from the result.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, object> Execute(IdentityType identityType, string identity, int[] idPartnerRoleList = null)
    {
      if (string.IsNullOrEmpty(identity))
        throw new ArgumentNullException("identity");

      PartnerExists cmd = new PartnerExists()
      {
        IdentityType = identityType,
        Identity = identity,
        IDPartnerRoleList = idPartnerRoleList
      };
      // DataPortal.Execute returns the executed command, and the outputs are read from that
      // returned object, hence the reassignment of cmd.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        cmd.Execute();
      else
        cmd = DataPortal.Execute<PartnerExists>(cmd);

      // IDPartner is int.MinValue when the call returned no integer partner ID.
      return new System.Collections.Generic.Dictionary<string, object>(3)
      {
        {"IDContact", cmd.IDContact},
        {"IDPartner", cmd.IDPartner},
        {"ContactName", cmd.ContactName}
      };
    }

    /// <summary>
    /// Matches the synchronous identity overload. When already on the server the command still runs
    /// synchronously, and only the DataPortal call is awaited.
    /// </summary>
    public static async Task<System.Collections.Generic.Dictionary<string, object>> ExecuteAsync(IdentityType identityType, string identity, int[] idPartnerRoleList = null)
    {
      if (string.IsNullOrEmpty(identity))
        throw new ArgumentNullException("identity");

      PartnerExists cmd = new PartnerExists()
      {
        IdentityType = identityType,
        Identity = identity,
        IDPartnerRoleList = idPartnerRoleList
      };
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        cmd.Execute();
      else
        cmd = await DataPortal.ExecuteAsync<PartnerExists>(cmd);

      return new System.Collections.Generic.Dictionary<string, object>(3)
      {
        {"IDContact", cmd.IDContact},
        {"IDPartner", cmd.IDPartner},
        {"ContactName", cmd.ContactName}
      };
    }

    /// <summary>
    /// int.MinValue marks an absent contact ID here and is rejected. Only IDPartner is returned,
    /// and it is int.MinValue when no partner was found.
    /// </summary>
    public static int Execute(int idContact, int[] idPartnerRoleList = null)
    {
      if (idContact.Equals(int.MinValue))
        throw new ArgumentNullException("idContact");

      PartnerExists cmd = new PartnerExists()
      {
        IDContact = idContact,
        IDPartnerRoleList = idPartnerRoleList
      };
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        cmd.Execute();
      else
        cmd = DataPortal.Execute<PartnerExists>(cmd);

      return cmd.IDPartner;
    }

    /// <summary>
    /// Asynchronous form of the contact overload, with the same validation and return value.
    /// </summary>
    public static async Task<int> ExecuteAsync(int idContact, int[] idPartnerRoleList = null)
    {
      if (idContact.Equals(int.MinValue))
        throw new ArgumentNullException("idContact");

      PartnerExists cmd = new PartnerExists()
      {
        IDContact = idContact,
        IDPartnerRoleList = idPartnerRoleList
      };
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        cmd.Execute();
      else
        cmd = await DataPortal.ExecuteAsync<PartnerExists>(cmd);

      return cmd.IDPartner;
    }

    #endregion

    #region Constructor

    private PartnerExists()
    {
      // Force use of factory methods
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Rebuilds the command from serialized data after a DataPortal round trip.
    /// </summary>
    private PartnerExists(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion

    #region Data access

    private void Execute()
    {
      IPersister p = ServiceProvider.GetService<IPersister>();
      // The capacity of 7 equals the most entries this method can add: IDContact, IdentityType,
      // Identity, ContactName, IDOwner, IDPartner and IDPartnerRoleTable.
      DataMap map = new DataMap(7);

      // Without a contact ID, the IDContact entry is registered with its int type and a null
      // value. In the identity path this slot is read back after the call.
      if (this.IDContact != int.MinValue)
        map.Add("IDContact", this.IDContact);
      else
        map.Add(("IDContact", typeof(int)), null);

      // The identity parameters are sent only for an identity lookup. ContactName is registered as
      // a string output of size 255 with a null starting value.
      if (!string.IsNullOrEmpty(this.Identity))
      {
        map.Add("IdentityType", this.IdentityType.ToString());
        map.Add("Identity", this.Identity);
        map.Add(("ContactName", (OutputMapping)(typeof(string), 255)), null);
      }
      // The owner ID always comes from the current user's identity and cannot be supplied by the
      // caller.
      map.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
      map.Add(("IDPartner", typeof(int)), null);
      // The role list is passed as given, so a null list reaches the persister as null.
      map.Add("IDPartnerRoleTable", this.IDPartnerRoleList);

      p.Execute("pPartner_Exists", map);

      object result;
      // IDContact and ContactName are stored only when the returned contact ID is an int and the
      // name is a non-null string. Otherwise both keep their previous values.
      if (!string.IsNullOrEmpty(this.Identity))
      {
        result = map["IDContact"];
        if (result is int)
        {
          var id = (int)result;
          var name = map["ContactName"] as string;
          if (name != null)
          {
            this.IDContact = id;
            this.ContactName = name;
          }
        }
      }
      // Any non-int result, such as null, maps to int.MinValue, the value the public overloads
      // report as "no partner".
      result = map["IDPartner"];
      if (result is int)
      {
        this.IDPartner = (int)result;
      }
      else
        this.IDPartner = int.MinValue;

      return;
    }

    #endregion

    #region DataPortal overrides

    /// <summary>
    /// On the server side of the DataPortal, the command runs the same private Execute that the
    /// factories call directly.
    /// </summary>
    protected override void DataPortalExecute()
    {
      this.Execute();
    }

    #endregion
  }
}
