/*
 * Shared base for collections of partner links that belong to one partner. It keeps the owning
 * partner id in _idPartner, pushes any change of it onto the matching side of each child, and
 * carries it through serialization. Fetch queries pPartnerLink_S by partner and optional direction
 * and builds the children through the subclass's factory. Update deletes removed children before
 * saving the rest, and DataPortalUpdate runs that inside a transaction scope. Virtual defaults map
 * a contact type to a partner type, link type and direction for AddNew.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using Newtonsoft.Json;
using VELVITO.Library.Core;

namespace VELVITO.Library.Contact
{
  [Serializable]
  [RunLocal]
  public abstract class PartnerLinkCollectionBase<T, C> : BusinessListBase<T, C>
    where T : PartnerLinkCollectionBase<T, C>
    where C : PartnerLink
  {
    #region Business Methods

    /// <summary>
    /// int.MinValue marks that no partner is set yet; OnGetState does not write that value.
    /// </summary>
    protected int _idPartner = int.MinValue;
    public int IDPartner
    {
      get => _idPartner;
      set
      {
        // Only a real change rewrites the children: From2To links take the value as IDPartnerFrom
        // and To2From links as IDPartnerTo, while links with any other direction are left alone.
        if (!_idPartner.Equals(value))
        { 
          _idPartner = value;

          foreach (C pl in this.Where(p => p.Direction == PartnerLinkDirection.From2To))
            pl.IDPartnerFrom = _idPartner;

          foreach (C pl in this.Where(p => p.Direction == PartnerLinkDirection.To2From))
            pl.IDPartnerTo = _idPartner;
        }
      }
    }

    public abstract C AddNew(
      int idContactType, 
      PartnerLinkDirection direction,
      int idPartnerLink = int.MinValue,
      int idPartnerLinkType = int.MinValue,
      int idPartnerType = int.MinValue,
      int idOwner = int.MinValue);


    // Default assumption (mostly used for auto collections it seems), more often overridden
    protected virtual int GetPartnerType(int idContactType)
    {
      // Contact types 1002 and 1010 share partner type 3030; any unlisted type throws
      // NotImplementedException.
      switch (idContactType)
      {
        case 1002:
        case 1010:
          return 3030;

        case 1006:
          return 3010;

        case 1007:
          return 3100;

        default:
          throw new NotImplementedException();
      }
    }

    // Default assumption (mostly used for auto collections it seems), often overridden
    protected virtual PartnerLinkDirection GetPartnerLinkDirection(int idContactType)
    {
      // Every contact type defaults to From2To here.
      return PartnerLinkDirection.From2To;
    }

    protected virtual int GetPartnerLinkType(int idContactType)
    {
      // Each of the four listed contact types maps to its own link type, for example 1010 gives
      // 3010; anything else throws.
      switch (idContactType)
      {
        case 1002:
          return 3002;

        case 1006:
          return 3006;

        case 1007:
          return 3007;

        case 1010:
          return 3010;

        default:
          throw new NotImplementedException();
      }
    }

    #endregion

    #region Constructors

    protected PartnerLinkCollectionBase()
    { }

    /// <summary>
    /// Prevent serialization support on build where it is not allowed.
    /// </summary>
    protected PartnerLinkCollectionBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    #endregion

    #region Serialization

    /// <summary>
    /// Add object fields to the provided <see cref="SerializationInfo"/>
    /// parameter.
    /// </summary>
    /// <param name="info">SerializationInfo to use.</param>
    protected override void OnGetState(SerializationInfo info)
    {
      base.OnGetState(info);

      // The unset marker is not written, so the state carries the entry only for a real partner
      // id.
      if (this._idPartner != int.MinValue)
        info.AddValue("_idPartner", this._idPartner);
    }

    /// <summary>
    /// Retrieve object fields from the provided <see cref="SerializationInfo"/>
    /// parameter.
    /// </summary>
    /// <param name="info">SerializationInfo to use.</param>
    protected override void OnSetState(SerializationInfo info)
    {
      var names = info.GetNameSet();

      base.OnSetState(info);

      // The name set is read first so the optional entry is read only when present; when it is
      // absent, the field keeps its current value.
      if (names.Contains("_idPartner"))
        this._idPartner = info.GetValue<int>("_idPartner");
    }

    #endregion

    #region Data Access

    [Serializable]
    protected sealed class Criteria : CriteriaBase<PartnerLinkCollectionBase<T, C>.Criteria>
    {
      /// <summary>
      /// Only partner id and direction are needed to select the rows.
      /// </summary>
      public Criteria(int idPartner, PartnerLinkDirection direction)
      {
        IDPartner = idPartner;
        Direction = direction;
      }

      private Criteria(SerializationInfo info, StreamingContext context)
        : base(info, context)
      { }

      #region Managed Properties

      private static IPropertyInfo<int> IDPartnerProperty =
        RegisterProperty<int>(p => p.IDPartner);

      public int IDPartner
      {
        get => ReadProperty(IDPartnerProperty);
        private set => LoadProperty(IDPartnerProperty, value);
      }

      private static IPropertyInfo<PartnerLinkDirection> DirectionProperty =
        RegisterProperty<PartnerLinkDirection>(p => p.Direction);

      public PartnerLinkDirection Direction
      {
        get => ReadProperty(DirectionProperty);
        private set => LoadProperty(DirectionProperty, value);
      }
          
      #endregion
    }

    /// <summary>
    /// A new collection starts empty, so creation has nothing to load.
    /// </summary>
    protected void Create()
    {
      // No implementation required as there is no properchild each
    }

    protected virtual void Fetch(PartnerLinkCollectionBase<T, C>.Criteria criteria)
    {
      // The partner id is stored before fetching so that later AddNew calls and IDPartner
      // comparisons use it.
      this._idPartner = criteria.IDPartner;

      // Direction None is passed as null rather than as an enum value.
      DataMap map = new DataMap
      {
        { "IDPartner", this._idPartner },
        { "Direction",  criteria.Direction != PartnerLinkDirection.None ? (object)criteria.Direction : null }
      };

      // Each returned row becomes a child through the factory from GetGetChildMethod.
      this.Fetch("pPartnerLink_S", map, this.GetGetChildMethod());
    }

    protected abstract Func<DataMap, C> GetGetChildMethod();

    public virtual void Update()
    {
      // Change notifications are batched for the whole save.
      using (this.CollectionChangedBatch())
      {
        // Deletes run before updates, and the deleted list is then cleared so the same children
        // are not deleted again on the next save.
        foreach (C child in DeletedList)
          child.DeleteSelf();

        DeletedList.Clear();

        // Each remaining child saves its contact and, if its own fields changed, its own row.
        foreach (PartnerLink child in this)
          child.Update();
      }
    }

    protected override void DataPortalCreate(object criteria)
    {
      this.Create();
    }

    protected override void DataPortalFetch(object criteria)
    {
      // The cast assumes the criteria came from this class's factories; any other type throws
      // InvalidCastException.
      PartnerLinkCollectionBase<T, C>.Criteria _criteria = (PartnerLinkCollectionBase<T, C>.Criteria)criteria;
      this.Fetch(_criteria);
    }

    protected override void DataPortalUpdate()
    {
      // Complete is reached only if Update returns normally, so an exception leaves the scope
      // disposed without completion.
      using (var tr = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        this.Update();
        tr.Complete();
      }
    }

    #endregion
  }
}
