/*
 * Represents one link between two partners together with the contact behind the linked partner. A
 * link is built either new, through New, Criteria and Create, or from a data row, through Get and
 * Fetch. Direction decides whether the owning partner sits on the From side or the To side. The
 * contact is loaded lazily, synchronously by EnsureContact or asynchronously by the Contact
 * getter, or it is created fresh for a new link. Update saves the contact first. It then copies
 * the generated partner id and contact id into the link before writing the link's own row.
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
using AvalancheX.Tools;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using VELVITO.Library.Core;

namespace VELVITO.Library.Contact
{
  [Serializable]
  public class PartnerLink : BusinessBase<PartnerLink>
  {
    #region Business Methods

    protected static IPropertyInfo<int> IDPartnerFromProperty =
      RegisterProperty<int>(p => p.IDPartnerFrom);

    public int IDPartnerFrom
    {
      get => ReadProperty(IDPartnerFromProperty);
      // Internal so that PartnerLinkCollectionBase.IDPartner can repoint From2To links at a new
      // owning partner.
      internal set => SetProperty(IDPartnerFromProperty, value);
    }


    protected static IPropertyInfo<int> IDPartnerLinkTypeProperty =
      RegisterProperty<int>(p => p.IDPartnerLinkType, BRATEREX.Library.Properties.Resources.PartnerLink_PartnerLinkTypeName);

    /// <summary>
    /// There is no setter, so the value comes only from Create or from the fetched row; Create also
    /// uses it to look up the type name.
    /// </summary>
    public int IDPartnerLinkType
    {
      get => ReadProperty(IDPartnerLinkTypeProperty);
    }


    protected static IPropertyInfo<int> IDPartnerToProperty =
      RegisterProperty<int>(p => p.IDPartnerTo);

    public int IDPartnerTo
    {
      get => ReadProperty(IDPartnerToProperty);
      // Internal so the collection can repoint To2From links; for From2To links, Update overwrites
      // it with the partner id read back after the contact is saved.
      internal set => SetProperty(IDPartnerToProperty, value);
    }


    protected static IPropertyInfo<string> PartnerLinkTypeNameProperty =
      RegisterProperty<string>(p => p.PartnerLinkTypeName,
        BRATEREX.Library.Properties.Resources.PartnerLink_PartnerLinkTypeName,
        new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    

    public string PartnerLinkTypeName
    {
      get { return ReadProperty(PartnerLinkTypeNameProperty); }
    }


    protected static IPropertyInfo<int> IDPartnerTypeProperty =
      RegisterProperty<int>(p => p.IDPartnerType,
        new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

    /// <summary>
    /// Selects which entry of the contact's PartnerCollection belongs to this link, both when a new
    /// contact is prepared and when Update reads back the saved partner id.
    /// </summary>
    public int IDPartnerType
    {
      get => ReadProperty(IDPartnerTypeProperty);
    }


    protected static IPropertyInfo<int> IDContactProperty =
      RegisterProperty<int>(p => p.IDContact,
        new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

    public int IDContact
    {
      // Update fills this from the saved contact, so a new link carries its contact id only after
      // the contact has been written.
      get => ReadProperty(IDContactProperty);
    }


    protected static IPropertyInfo<int> IDContactTypeProperty =
      RegisterProperty<int>(p => p.IDContactType,
        new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

    public int IDContactType
    {
      get => ReadProperty(IDContactTypeProperty);
    }


    protected static IPropertyInfo<string> ContactNameProperty =
      RegisterProperty<string>(p => p.ContactName,
        BRATEREX.Library.Properties.Resources.PartnerLink_ContactName,
        new PropertyMetadata.Insert(false),
        new PropertyMetadata.Update(false),
        new PropertyMetadata.TrackStatus(false, false, false));

    public string ContactName
    {
      // OnChildChanged keeps this in step with the loaded contact's name.
      get => ReadProperty(ContactNameProperty);
    }


    protected static IPropertyInfo<PartnerLinkDirection> DirectionProperty =
      RegisterProperty<PartnerLinkDirection>(p => p.Direction, BRATEREX.Library.Properties.Resources.PartnerLink_DirectionName,
        new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    

    public PartnerLinkDirection Direction
    {
      get => ReadProperty(DirectionProperty);
    }

    protected static IPropertyInfo<string> DirectionNameProperty =
      RegisterProperty<string>(p => p.DirectionName, BRATEREX.Library.Properties.Resources.PartnerLink_DirectionName,
        new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));


    public string DirectionName
    {
      // The value is computed from Direction on each read rather than taken from its registered
      // field; None or any other value gives an empty string.
      get => this.Direction == PartnerLinkDirection.From2To
        ? BRATEREX.Library.Properties.Resources.PartnerLink_DirectionName_From2To
        : this.Direction == PartnerLinkDirection.To2From
          ? BRATEREX.Library.Properties.Resources.PartnerLink_DirectionName_To2From
          : string.Empty;
    }


    /// <summary>
    /// The field is filled in one of three ways: asynchronously by the Contact getter,
    /// synchronously by LoadContact through EnsureContact, or as a fresh contact by LoadContactNew.
    /// </summary>
    protected static IPropertyInfo<VELVITO.Library.Core.Contact> ContactProperty =
      RegisterProperty<VELVITO.Library.Core.Contact>(p => p.Contact);

    /// <summary>
    /// Called by the system to lazy load Contact from the database
    /// </summary>
    protected virtual void LoadContactAsync()
    {
      // Only contact type 1200 is handled, and any other type throws NotImplementedException, so
      // the Contact getter fails for such links.
      switch (IDContactType)
      {
        case 1200: // VEHICLE
          LoadBasePropertyAsync<VELVITO.Library.Core.Contact, PartnerVehicleEdit>(ContactProperty,
            () => PartnerVehicleEdit.GetAsync(IDContact));
          break;
        default:
          throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Called by the system to lazy load Contact
    /// </summary>
    public virtual void LoadContact(int idOwner = int.MinValue, bool forB2B = false)
    {
      switch (IDContactType)
      {
        case 1200: // VEHICLE
          // The contact is loaded by IDContact, which for an existing link comes from the fetched
          // row.
          LoadProperty(ContactProperty, PartnerVehicleEdit.Get(IDContact));
          break;
        default:
          throw new NotImplementedException();
      }
    }

    protected virtual void LoadContactNew(PartnerLink.Criteria criteria)
    {
      VELVITO.Library.Core.Contact contact = null;

      // A new link has no stored contact, so one is created from the contact type instead of
      // fetched.
      switch (this.IDContactType)
      {
        case 1200: // VEHICLE
          contact = PartnerVehicleEdit.New();
          break;
        default:
          throw new NotImplementedException();
      }

      ((IPartner)contact).PartnerCollection.First(p => p.IDObjectType == criteria.IDPartnerType).Selected = true;
      // The preceding line marks as selected the contact's partner entry whose object type matches
      // the criteria's partner type. First throws if no entry matches, and the IDPartner of that
      // entry is what Update reads back later.
      LoadProperty(ContactProperty, contact);
    }

    /// <summary>
    /// Returns the uderlying contact, loads it if necessary.
    /// </summary>
    public VELVITO.Library.Core.Contact EnsureContact(int idOwner = int.MinValue, bool forB2B = false)
    {
      // The contact is loaded only when the field has no value yet: a new link gets a fresh
      // contact and an existing link loads its stored one.
      if (!FieldManager.FieldHasValue(ContactProperty))
        if (IsNew)
          switch (this.Direction)
          {
            case PartnerLinkDirection.To2From:
              // Criteria expects the owning partner first, so To2From passes IDPartnerTo,
              // mirroring the swap in Create. For example, a To2From link with From 7 and To 5
              // rebuilds criteria with idPartner 5 and idPartnerLink 7.
              this.LoadContactNew(new PartnerLink.Criteria(this.IDPartnerTo, this.IDPartnerLinkType, this.IDPartnerFrom, this.Direction, this.IDPartnerType, this.IDContactType, idOwner));
              break;
            case PartnerLinkDirection.From2To:
              this.LoadContactNew(new PartnerLink.Criteria(this.IDPartnerFrom, this.IDPartnerLinkType, this.IDPartnerTo, this.Direction, this.IDPartnerType, this.IDContactType, idOwner));
              break;
            default:
              // None cannot be mapped to an owning side, so it throws.
              throw new InvalidOperationException();
          }
        else
          LoadContact(idOwner, forB2B);

      return ReadProperty(ContactProperty);
    }

    /// <summary>
    /// Returns the Contact, loads when necessary.
    /// Use this only when short of synconrous loading is not an option. Otherwise use EnsureContact instead.
    /// </summary>
    public VELVITO.Library.Core.Contact Contact
    {
      get
      {
        // An asynchronous load starts only when the field does not exist yet, and the getter
        // returns the current field value at once, which may be the value from before that load
        // finishes.
        if (!FieldManager.FieldExists(ContactProperty))
          LoadContactAsync();

        return ReadProperty(ContactProperty);
      }
    }

    #endregion

    #region Overrides

    protected override void OnChildChanged(ChildChangedEventArgs e)
    {
      // When the child contact's Name changes, the new name is copied into ContactName so the
      // link's own display name stays current.
      if (e.ChildObject is Core.Contact && e.PropertyChangedArgs.PropertyName.Equals("Name"))
        SetProperty(ContactNameProperty, this.Contact.Name);

      base.OnChildChanged(e);
    }

    #endregion

    #region Rules

    protected override void AddBusinessRules()
    {
      // Only the three ids that identify the link get required-value rules.
      ValidationRules.AddRule(
        CommonRules.ValueRequired<int>,
        new RuleArgs(IDPartnerFromProperty));

      ValidationRules.AddRule(
        CommonRules.ValueRequired<int>,
        new RuleArgs(IDPartnerLinkTypeProperty));

      ValidationRules.AddRule(
        CommonRules.ValueRequired<int>,
        new RuleArgs(IDPartnerToProperty));
    }

    #endregion

    #region Factory Methods

    internal static PartnerLink New(int idPartner, int idPartnerLinkType, int idPartnerLink, PartnerLinkDirection direction, int idPartnerType, int idContactType, int idOwner)
    {
      // idPartner is the collection's partner and idPartnerLink is the other side; Create places
      // them into From and To according to direction.
      var criteria = new PartnerLink.Criteria(idPartner, idPartnerLinkType, idPartnerLink, direction, idPartnerType, idContactType, idOwner);
      var result = new PartnerLink();
      result.Create(criteria);
      return result;
    }

    internal static PartnerLink Get(DataMap map)
    {
      // Builds a link from one data row; the collection supplies this as its child factory.
      return new PartnerLink(map);
    }

    #endregion

    #region Constructor
    
    protected PartnerLink(DataMap map) 
      : this()
    {
      // Fetch marks the object old, so rows loaded here are updated on save rather than treated as
      // new.
      this.Fetch(map);
    }

    protected PartnerLink()
    {
      // Prevent direct creation
    }

    /// <summary>
    /// Prevent serialization support on build where it is not allowed.
    /// </summary>
    protected PartnerLink(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    #endregion

    #region Data Access

    [Serializable]
    protected sealed class Criteria : CriteriaBase<PartnerLink.Criteria>
    {
      /// <summary>
      /// Carries everything Create and LoadContactNew need for a new link; the private setters keep
      /// these values fixed after construction.
      /// </summary>
      public Criteria(
        int idPartner, int idPartnerLinkType, int idPartnerLink, PartnerLinkDirection direction,
        int idPartnerType, int idContactType, int idOwner)
      {
        IDPartner = idPartner;
        IDPartnerLinkType = idPartnerLinkType;
        IDPartnerLink = idPartnerLink;
        Direction = direction;
        IDPartnerType = idPartnerType;
        IDContactType = idContactType;
        IDOwner = idOwner;
      }

      private Criteria(SerializationInfo info, StreamingContext context)
        : base(info, context)
      { }

      #region Managed Properties
      private static IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);

      public int IDPartner
      {
        get { return ReadProperty(IDPartnerProperty); }
        private set { LoadProperty(IDPartnerProperty, value); }
      }

      private static IPropertyInfo<int> IDPartnerLinkTypeProperty = RegisterProperty<int>(p => p.IDPartnerLinkType);

      public int IDPartnerLinkType
      {
        get { return ReadProperty(IDPartnerLinkTypeProperty); }
        private set { LoadProperty(IDPartnerLinkTypeProperty, value); }
      }

      private static IPropertyInfo<int> IDPartnerLinkProperty = RegisterProperty<int>(p => p.IDPartnerLink);

      public int IDPartnerLink
      {
        get { return ReadProperty(IDPartnerLinkProperty); }
        private set { LoadProperty(IDPartnerLinkProperty, value); }
      }

      private static IPropertyInfo<PartnerLinkDirection> DirectionProperty = RegisterProperty<PartnerLinkDirection>(p => p.Direction);

      public PartnerLinkDirection Direction
      {
        get => ReadProperty(DirectionProperty);
        private set => LoadProperty(DirectionProperty, value);
      }

      private static IPropertyInfo<int> IDPartnerTypeProperty = RegisterProperty<int>(p => p.IDPartnerType);

      public int IDPartnerType
      {
        get => ReadProperty(IDPartnerTypeProperty);
        private set => LoadProperty(IDPartnerTypeProperty, value);
      }

      private static IPropertyInfo<int> IDContactTypeProperty = RegisterProperty<int>(p => p.IDContactType);

      public int IDContactType
      {
        get { return ReadProperty(IDContactTypeProperty); }
        private set { LoadProperty(IDContactTypeProperty, value); }
      }

      private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

      public int IDOwner
      {
        get { return ReadProperty(IDOwnerProperty); }
        private set { LoadProperty(IDOwnerProperty, value); }
      }

      #endregion
    } // Criteria

    protected void Create(PartnerLink.Criteria criteria)
    {
      // This must be loaded first, because the next step reads IDPartnerLinkType to find its name
      // in the PartnerLinkTypeX dial.
      this.LoadProperty(PartnerLink.IDPartnerLinkTypeProperty, criteria.IDPartnerLinkType);

      DialEntry d = (DialEntry)ToolSupport.GetDial("PartnerLinkTypeX").GetEntry("ID", this.IDPartnerLinkType);
      this.LoadProperty(PartnerLink.PartnerLinkTypeNameProperty, d.Name);

      this.LoadProperty(PartnerLink.DirectionProperty, criteria.Direction);

      // The owning partner goes on the From side for From2To and on the To side for To2From. For
      // example, partner 5 with link 7 gives From 5 and To 7 for From2To, and From 7 and To 5 for
      // To2From.
      switch (this.Direction)
      {
        case PartnerLinkDirection.From2To:
          this.LoadProperty(PartnerLink.IDPartnerFromProperty, criteria.IDPartner);
          this.LoadProperty(PartnerLink.IDPartnerToProperty, criteria.IDPartnerLink);
          break;
        case PartnerLinkDirection.To2From:
          this.LoadProperty(PartnerLink.IDPartnerFromProperty, criteria.IDPartnerLink);
          this.LoadProperty(PartnerLink.IDPartnerToProperty, criteria.IDPartner);
          break;
        default:
          throw new System.InvalidOperationException();
      }

      this.LoadProperty(PartnerLink.IDPartnerTypeProperty, criteria.IDPartnerType);
      this.LoadProperty(PartnerLink.IDContactTypeProperty, criteria.IDContactType);

      // This depends on IDContactType being loaded above, since LoadContactNew dispatches on it.
      this.LoadContactNew(criteria);
    }

    protected void Fetch(DataMap map)
    {
      // FetchValues fills the registered properties from the row.
      this.FetchValues(map);
      this.MarkOld();
    }

    public virtual void Update()
    {
      // Nothing is written when neither the link nor its children have changed.
      if (!this.IsDirty)
        return;

      // The contact is saved first so that its partner entry and contact id exist before the link
      // row is written.
      this.EnsureContact().Update();

      // Reads the IDPartner of the contact's entry for this link's partner type. That id is stored
      // on the non-owning side: To for From2To, otherwise From.
      int idPartner = ((IPartner)this.Contact).PartnerCollection.First(p => p.IDObjectType == this.IDPartnerType).IDPartner;

      if (this.Direction == PartnerLinkDirection.From2To)
        this.LoadProperty(PartnerLink.IDPartnerToProperty, idPartner);
      else
        this.LoadProperty(PartnerLink.IDPartnerFromProperty, idPartner);

      this.LoadProperty(PartnerLink.IDContactProperty, this.Contact.IDContact);

      // Only a link whose own fields are dirty writes its row through pPartnerLink_I.
      if (this.IsSelfDirty)
        this.Update("pPartnerLink_I", -1, true);

      // After MarkOld, a later call with no changes returns early, and DeleteSelf treats the link
      // as stored.
      MarkOld();
    }

    internal void DeleteSelf()
    {
      // Returns without any call when the link is new or not dirty.
      if (!this.IsDirty || this.IsNew)
        return;

      this.Update("pPartnerLink_D", -1, true);

      // MarkNew after the delete makes a further DeleteSelf on the same object do nothing.
      this.MarkNew();
    }

    #endregion
  }
}
