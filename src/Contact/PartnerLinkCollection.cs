/*
 * Concrete collection of PartnerLink children for one partner. AddNew fills any unspecified link
 * type, direction and partner type from the base class defaults for the contact type, then creates
 * the child through PartnerLink.New with the collection's partner id. The factories work in place
 * when already running on the server and go through the data portal otherwise. Fetching uses
 * partner id and direction criteria, and GetGetChildMethod builds each child from a row.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Transport.Client;
using Newtonsoft.Json;
using VELVITO.Library.Core;

namespace VELVITO.Library.Contact
{
  [Serializable]
  public sealed class PartnerLinkCollection : PartnerLinkCollectionBase<PartnerLinkCollection, PartnerLink>
  {
    #region Business Methods

    public override PartnerLink AddNew(
      int idContactType, 
      PartnerLinkDirection direction = PartnerLinkDirection.None,
      int idPartnerLink = int.MinValue,
      int idPartnerLinkType = int.MinValue,
      int idPartnerType = int.MinValue,
      int idOwner = int.MinValue)
    {
      // int.MinValue and None mean "not supplied". For example, AddNew(1002) with no other
      // arguments uses link type 3002, direction From2To and partner type 3030, and leaves
      // IDPartnerTo at int.MinValue.
      var result = PartnerLink.New(this._idPartner,
        idPartnerLinkType == int.MinValue ? this.GetPartnerLinkType(idContactType) : idPartnerLinkType,
        idPartnerLink,
        direction == PartnerLinkDirection.None ? GetPartnerLinkDirection(idContactType) : direction,
        idPartnerType == int.MinValue ? this.GetPartnerType(idContactType) : idPartnerType,
        idContactType,
        idOwner);
      this.Add(result);
      return result;
    }

    #endregion

    #region Factory Methods

    public static PartnerLinkCollection New()
    {
      // On the server the collection is built and created in place; elsewhere the data portal
      // performs the create.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new PartnerLinkCollection();
        result.Create();
        return result;
      }

      return DataPortal.Create<PartnerLinkCollection>();
    }

    public static void Get(EventHandler<DataPortalResult<PartnerLinkCollection>> callback, int idPartner, PartnerLinkDirection direction)
    {
      // Callback form: the result is handed to callback when the fetch completes.
      DataPortal.BeginFetch<PartnerLinkCollection>((PartnerLinkCollectionBase<PartnerLinkCollection, PartnerLink>.Criteria)new PartnerLinkCollection.Criteria(idPartner, direction), callback);
    }

    public static PartnerLinkCollection Get(int idPartner, PartnerLinkDirection direction)
    {
      return PartnerLinkCollection.Get((PartnerLinkCollectionBase<PartnerLinkCollection, PartnerLink>.Criteria)new PartnerLinkCollection.Criteria(idPartner, direction));
    }

    private static PartnerLinkCollection Get(PartnerLinkCollectionBase<PartnerLinkCollection, PartnerLink>.Criteria criteria)
    {
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new PartnerLinkCollection();
        result.Fetch(criteria);
        return result;
      }

      return DataPortal.Fetch<PartnerLinkCollection>((PartnerLinkCollectionBase<PartnerLinkCollection, PartnerLink>.Criteria)criteria);
    }

    public static Task<PartnerLinkCollection> GetAsync(int idPartner, PartnerLinkDirection direction)
    {
      // This always goes through the data portal, without the server shortcut used by the
      // synchronous Get.
      return DataPortal.FetchAsync<PartnerLinkCollection>((PartnerLinkCollectionBase<PartnerLinkCollection, PartnerLink>.Criteria)new PartnerLinkCollection.Criteria(idPartner, direction));
    }

    private PartnerLinkCollection() 
    { /* Prevent direct creation */ }

    /// <summary>
    /// Prevent serialization support on build where it is not allowed.
    /// </summary>
    private PartnerLinkCollection(
      System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    { }

    #endregion

    protected override Func<AvalancheX.Data.DataMap, PartnerLink> GetGetChildMethod()
    {
      // Supplies PartnerLink.Get as the row-to-child factory used by the base Fetch.
      return PartnerLink.Get;
    }
  }
}
