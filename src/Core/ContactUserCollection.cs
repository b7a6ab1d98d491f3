using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Core
{
  /// <summary>
  /// ContactUserCollection (read only list).<br/>
  /// This is a generated base class of <see cref="ContactUserCollection"/> business object.
  /// </summary>
  /// <remarks>
  /// The items of the collection are <see cref="ContactUser"/> objects.
  /// </remarks>
  [Serializable]
  public sealed partial class ContactUserCollection : BusinessListBase<ContactUserCollection, ContactUser>
  {
    #region Factory Methods

    /// <summary>
    /// Loads a <see cref="ContactUserCollection"/> collection asynchronously.
    /// </summary>
    /// <param name="callback">The completion callback method.</param>
    public static void Get(EventHandler<DataPortalResult<ContactUserCollection>> callback, string contactRoleCode)
    {
      DataPortal.BeginFetch<ContactUserCollection>(new Criteria(contactRoleCode), callback);
    }

    /// <summary>
    /// Loads a <see cref="ContactUserCollection"/> collection.
    /// </summary>
    public static ContactUserCollection Get(string contactRoleCode)
    {
      return Get(new Criteria(contactRoleCode));
    }

    private static ContactUserCollection Get(Criteria criteria )
    {
      // On the client the fetch runs in-process; otherwise it goes through the data portal.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
      {
        var result = new ContactUserCollection();
        result.Fetch(criteria);
        return result;
      }
      else
      {
        return DataPortal.Fetch<ContactUserCollection>(criteria);
      }
    }
    /// <summary>
    /// Loads a <see cref="ContactUserCollection"/> collection asynchronously.
    /// </summary>
    public static Task<ContactUserCollection> GetAsync(string contactRoleCode)
    {
      // Unlike the synchronous Get, this always uses the data portal, whatever the execution
      // location.
      return DataPortal.FetchAsync<ContactUserCollection>(new Criteria(contactRoleCode));
    }
    #endregion

    #region Constructor

    private ContactUserCollection() { /* require use of factory method */ }
    private ContactUserCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { /* require use of factory method */ }

    #endregion

    #region Data Access
    private void Fetch(Criteria criteria)
    {
      // The current user's ID is added alongside the criteria parameters, so the list holds only
      // contacts visible to that user for the given role.
      var map = criteria.GetParameters(
        new DataMap {
          { "IDUser", ApplicationContext.User.Identity.IDUser },
        });

      // The -1 argument is passed in the same position as in the other fetch calls of this
      // library.
      base.Fetch("pContactUserList_S", map, ContactUser.Get, -1);
    }
    #endregion /Data Acces

    #region DataPortal Partial Methods

    /// <summary>
    /// Load a <see cref="ContactUserCollection"/> collection from the database.
    /// </summary>
    protected override void DataPortalFetch(object criteria)
    {
      Fetch((Criteria)criteria);
    }

    #endregion

  }
}
