/*
 * Models a link from one item to another, with a link type, an amount and unit on each side, a
 * position and the owner it belongs to. New links are built by Create, which loads the criteria
 * values and then calls pItemLink_Create to read back display fields and, when a rate applies, the
 * default units and amounts. Stored links are loaded by Fetch from a DataMap row. Several
 * validation rules and the edit checks read the parent ItemLinkCollection, so a link is expected
 * to sit in such a collection. Update writes through pItemLink_IU and DeleteSelf through
 * pItemLink_D, and both skip reversed links and foreign links the parent does not allow to be
 * edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using PropertyMetadata = AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Business object whose state is held in registered properties rather than plain fields; the
    /// statics below are the property descriptors that ReadProperty, SetProperty and LoadProperty
    /// work through.
    /// </summary>
    [Serializable]
    public sealed class ItemLink : AvalancheX.BusinessBase<ItemLink>, ILogChange
    {
        private static IPropertyInfo<int> IDItemLinkProperty = RegisterProperty<int>(p => p.IDItemLink, new PropertyMetadata.Key());
        private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
        private static IPropertyInfo<int> IDItemLinkTypeProperty = RegisterProperty<int>(p => p.IDItemLinkType);
        private static IPropertyInfo<int> IDItemFromProperty = RegisterProperty<int>(p => p.IDItemFrom);
        /// <summary>
        /// Carries LogHistory metadata built from the ITEMLINK tag, the From item property and the
        /// link type property paired with its own label, so history for this field is tied to those
        /// two values.
        /// </summary>
        private static IPropertyInfo<int> IDItemToProperty = RegisterProperty<int>(p => p.IDItemTo, new LogHistory("ITEMLINK", IDItemFromProperty, (IDItemLinkTypeProperty, "ItemLinkTypeX")));
        private static IPropertyInfo<decimal> AmountFromProperty = RegisterProperty<decimal>(p => p.AmountFrom);
        private static IPropertyInfo<decimal> AmountToProperty = RegisterProperty<decimal>(p => p.AmountTo);
        private static IPropertyInfo<int> IDUnitFromProperty = RegisterProperty<int>(p => p.IDUnitFrom);
        private static IPropertyInfo<int> IDUnitToProperty = RegisterProperty<int>(p => p.IDUnitTo);
        /// <summary>
        /// From here through IDUnitToListProperty, each descriptor is flagged Update(false) and
        /// Insert(false); Create fills several of them from the values pItemLink_Create returns.
        /// </summary>
        private static IPropertyInfo<decimal> IndivisibleAmountFromProperty = RegisterProperty<decimal>(p => p.IndivisibleAmountFrom, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<decimal> IndivisibleAmountToProperty = RegisterProperty<decimal>(p => p.IndivisibleAmountTo, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<string> NameItemToProperty = RegisterProperty<string>(p => p.NameItemTo, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<string> CodeItemToProperty = RegisterProperty<string>(p => p.CodeItemTo, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<int> IDObjectTypeToProperty = RegisterProperty<int>(p => p.IDObjectTypeTo, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<int> IDHierarchyRoleProperty = RegisterProperty<int>(p => p.IDHierarchyRole, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<bool> IsReversedProperty = RegisterProperty<bool>(p => p.IsReversed, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        /// <summary>
        /// Registered with a resource display name; MovePositionByOne changes it through the parent
        /// collection.
        /// </summary>
        private static IPropertyInfo<int> PositionProperty = RegisterProperty<int>(p => p.Position, BRATEREX.Library.Properties.Resources.ItemLink_Position);
        private static IPropertyInfo<string> HierarchyCategoryProperty = RegisterProperty<string>(p => p.HierarchyCategory, BRATEREX.Library.Properties.Resources.ItemLink_HierarchyCategory, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<bool> IsForeignItemLinkProperty = RegisterProperty<bool>(p => p.IsForeignItemLink, BRATEREX.Library.Properties.Resources.ItemLink_IsForeignItemLink, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        private static IPropertyInfo<bool> HasRateProperty = RegisterProperty<bool>(p => p.HasRate, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        /// <summary>
        /// Maps a unit ID to a pair of unit name and indivisible amount, as parsed by
        /// LoadIDUnitToList.
        /// </summary>
        private static IPropertyInfo<Dictionary<int, Tuple<string, decimal>>> IDUnitToListProperty = RegisterProperty<Dictionary<int, Tuple<string, decimal>>>(p => p.IDUnitToList, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        #region properties


        /// <summary>
        /// Read-only key; zero-valued until Update stores a new link and loads the returned ID.
        /// </summary>
        public int IDItemLink
        {
            get { return ReadProperty<int>(IDItemLinkProperty); }
        }

        /// <summary>
        /// Create sets this to the current user's IDOwner, and IsReadOnly treats any other owner as
        /// read-only.
        /// </summary>
        public int IDOwner
        {
            get { return ReadProperty<int>(IDOwnerProperty); }
            set { SetProperty<int>(IDOwnerProperty, value); }
        }

        public int IDItemLinkType
        {
            get { return ReadProperty<int>(IDItemLinkTypeProperty); }
            set { SetProperty<int>(IDItemLinkTypeProperty, value); }
        }

        public int IDItemFrom
        {
            get { return ReadProperty<int>(IDItemFromProperty); }
            set { SetProperty<int>(IDItemFromProperty, value); }
        }

        public int IDItemTo
        {
            get { return ReadProperty<int>(IDItemToProperty); }
            set { SetProperty<int>(IDItemToProperty, value); }
        }

        public decimal AmountFrom
        {
            get { return ReadProperty<decimal>(AmountFromProperty); }
            set { SetProperty<decimal>(AmountFromProperty, value); }
        }

        public decimal AmountTo
        {
            get { return ReadProperty<decimal>(AmountToProperty); }
            set { SetProperty<decimal>(AmountToProperty, value); }
        }

        public int IDUnitFrom
        {
            get { return ReadProperty<int>(IDUnitFromProperty); }
            set { SetProperty<int>(IDUnitFromProperty, value); }
        }

        public int IDUnitTo
        {
            get { return ReadProperty<int>(IDUnitToProperty); }
            set { SetProperty<int>(IDUnitToProperty, value); }
        }

        public int IDObjectTypeTo
        {
            get { return ReadProperty<int>(IDObjectTypeToProperty); }
            set { SetProperty<int>(IDObjectTypeToProperty, value); }
        }

        /// <summary>
        /// MinItemsCount is attached to this property, and CheckRulesEx raises a change
        /// notification for it.
        /// </summary>
        public string NameItemTo
        {
            get { return ReadProperty<string>(NameItemToProperty); }
            internal set { SetProperty<string>(NameItemToProperty, value); }
        }

        public string CodeItemTo
        {
            get { return ReadProperty<string>(CodeItemToProperty); }
            internal set { SetProperty<string>(CodeItemToProperty, value); }
        }

        public int IDHierarchyRole
        {
            get { return ReadProperty<int>(IDHierarchyRoleProperty); }
        }

        public bool IsReversed
        {
            get { return ReadProperty<bool>(IsReversedProperty); }
        }

        public int Position
        {
            get { return ReadProperty<int>(PositionProperty); }
            set { SetProperty<int>(PositionProperty, value); }
        }

        public string HierarchyCategory
        {
            get { return ReadProperty<string>(HierarchyCategoryProperty); }
        }

        public bool IsForeignItemLink
        {
            get { return ReadProperty<bool>(IsForeignItemLinkProperty); }
        }

        /// <summary>
        /// Not stored: each read looks up the "Unit" dial entry whose ID equals IDUnitTo and
        /// returns its Name value cast to string.
        /// </summary>
        public string UnitNameToPrint
        {
            get 
            {
                return (string)AvalancheX.Components.ToolSupport.GetDial("Unit").GetEntry("ID", this.IDUnitTo).GetPropertyValue("Name");
            }
        }


        public decimal IndivisibleAmountFrom
        {
            get { return ReadProperty<decimal>(IndivisibleAmountFromProperty); }
            set { SetProperty<decimal>(IndivisibleAmountFromProperty, value); }
        }

        /// <summary>
        /// No setter; Create loads it from the first entry of IDUnitToList when a rate applies.
        /// </summary>
        public decimal IndivisibleAmountTo
        {
            get { return ReadProperty<decimal>(IndivisibleAmountToProperty); }
        }

        public Dictionary<int, Tuple<string, decimal>> IDUnitToList
        {
            get { return ReadProperty<Dictionary<int, Tuple<string, decimal>>>(IDUnitToListProperty); }
        }

        public bool HasRate
        {
            get { return ReadProperty<bool>(HasRateProperty); }
            set { SetProperty<bool>(HasRateProperty, value); }
        }

        /// <summary>
        /// Assumes Parent is an ItemLinkCollection; the collection decides whether the move is
        /// possible and the link must also not be read-only.
        /// </summary>
        public bool CanMovePositionByOne(bool up)
        {
            return ((ItemLinkCollection)this.Parent).CanMoveItemPositionByOne(this, up) && !this.IsReadOnly;
        }

        /// <summary>
        /// Does not check CanMovePositionByOne or IsReadOnly itself, so callers run that check
        /// first.
        /// </summary>
        public void MovePositionByOne(bool up)
        {
            ((ItemLinkCollection)this.Parent).MoveItemPositionByOne(this, up);
        }

        /// <summary>
        /// Same answer as IsReadOnly, inverted.
        /// </summary>
        public bool CanEdit()
        {
            return !this.IsReadOnly;
        }

        /// <summary>
        /// Checks run in a fixed order: SuppressReadOnly wins over everything, then the base flag,
        /// then ownership, then the foreign-link permission. Example: a non-foreign link with
        /// IDOwner 5 read by a user whose IDOwner is 7 is read-only, even with the base flag false.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                if ((this.SuppressReadOnly))
                    return false;

                if ((base.IsReadOnly))
                    return true;

                if (this.IDOwner != ApplicationContext.User.Identity.IDOwner)
                    return true;

                ItemLinkCollection parentColl = this.Parent as ItemLinkCollection;
                // A foreign link is editable only inside an ItemLinkCollection whose
                // AllowForeignLinksEdit is true; with no parent collection it stays read-only.
                if (this.IsForeignItemLink)
                {
                    if (parentColl == null || !(parentColl.AllowForeignLinksEdit))
                        return true;
                }

                return false;
            }
            // Sets only the base flag; the getter can still report true from the owner or foreign
            // checks, or false under SuppressReadOnly.
            set
            {
                base.IsReadOnly = value;
            }
        }
        #endregion

        #region logging

        /// <summary>
        /// Part of ILogChange; this link always reports the default log type.
        /// </summary>
        public LogType LogType
        {
            get
            {
                return LogType.Default;
            }
        }
        #endregion

        #region business rules

        /// <summary>
        /// IDItemTo carries two uniqueness rules with different scopes. The unit IDs are only
        /// required when HasRate is set, through the local ValueRequired wrapper. MinItemsCount
        /// hangs on NameItemTo because it depends on the collection, not on a single field.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.ValidationRules.AddRule<RuleArgs>(UniqueInList, new RuleArgs(IDItemToProperty));
            base.ValidationRules.AddRule<RuleArgs>(ValidateAmountTo, new RuleArgs(AmountToProperty));
            base.ValidationRules.AddRule<RuleArgs>(ValidateAmountFrom, new RuleArgs(AmountFromProperty));
            base.ValidationRules.AddRule<RuleArgs>(ValueRequired<int>, new RuleArgs(IDUnitFromProperty));
            base.ValidationRules.AddRule<RuleArgs>(ValueRequired<int>, new RuleArgs(IDUnitToProperty));
            base.ValidationRules.AddRule<RuleArgs>(UniqueIDItemForUnionIntersection, new RuleArgs(IDItemToProperty));
            base.ValidationRules.AddRule<RuleArgs>(AllowedObjectTypes, new RuleArgs(IDObjectTypeToProperty));
            base.ValidationRules.AddRule<RuleArgs>(MinItemsCount, new RuleArgs(NameItemToProperty));
        }


        /// <summary>
        /// Reruns every rule, then raises a change notification for NameItemTo, the property
        /// carrying MinItemsCount, whose outcome depends on how many links the collection holds
        /// rather than on this link's own values.
        /// </summary>
        internal void CheckRulesEx()
        {
            this.ValidationRules.CheckRules();
            OnPropertyChanged("NameItemTo");
        }

        /// <summary>
        /// Counts every link in the parent, this one included, that shares IDItemTo and is not
        /// foreign, and fails when the count exceeds one. Example: three links to item 42, one of
        /// them foreign, give a count of 2 and fail. A foreign link is also flagged when two
        /// non-foreign siblings share its IDItemTo.
        /// </summary>
        private static RuleResult UniqueInList(object target, RuleArgs e)
        {
            RuleResult result = true;

            ItemLink item = target as ItemLink;
            if (item != null)
            {
                result = ((item.Parent as ItemLinkCollection).Count<ItemLink>(i => i.IDItemTo == item.IDItemTo && !i.IsForeignItemLink) <= 1);
                if (!result.Result)
                    return RuleResult.Failure(string.Format(AvalancheX.Properties.Resources.UniqueInListRule, IDItemToProperty.Name));
            }

            return result;
        }

        /// <summary>
        /// Applies only to non-foreign Concatenation or Combine links, which need at least one
        /// sibling; the count covers all links in the parent, foreign ones included. Example: a
        /// collection holding a single Combine link fails, and adding a second link makes it pass.
        /// </summary>
        private static RuleResult MinItemsCount(object target, RuleArgs e)
        {
            RuleResult result = true;

            ItemLink item = target as ItemLink;
            if (item != null)
            {
                if (item.IDItemLinkType == (int)ItemLinkTypeValue.Concatenation || item.IDItemLinkType == (int)ItemLinkTypeValue.Combine)
                {
                    if (!item.IsForeignItemLink)
                    {
                        result = (item.Parent as ItemLinkCollection).Count > 1;
                        if (!result.Result)
                            return RuleResult.Failure(BRATEREX.Library.Properties.Resources.ItemLink_MinItemsCount);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps the common required-value rule so the unit IDs are required only for non-foreign
        /// links with a rate; otherwise the rule passes.
        /// </summary>
        private static RuleResult ValueRequired<T>(object target, RuleArgs e) where T : IComparable
        {
            RuleResult result = true;

            ItemLink item = target as ItemLink;
            if (item != null && item.HasRate && !item.IsForeignItemLink)
            {
                result = CommonRules.ValueRequired<T>(target, e);
            }

            return result;
        }

        /// <summary>
        /// For non-foreign Combine links, the value read through e.PropertyInfo (registered for
        /// IDObjectTypeTo) must be ItemSet, ItemBOM or ItemTurnOver; any other object type fails.
        /// </summary>
        private static RuleResult AllowedObjectTypes(object target, RuleArgs e)
        {
            RuleResult result = true;

            ItemLink item = target as ItemLink;
            if (item != null && item.IDItemLinkType == (int)ItemLinkTypeValue.Combine && !item.IsForeignItemLink)
            {
                var propInfo = e.PropertyInfo;
                result = ((int)item.ReadProperty(propInfo)) == (int)ObjectTypeValue.ItemSet ||
                    ((int)item.ReadProperty(propInfo)) == (int)ObjectTypeValue.ItemBOM ||
                    ((int)item.ReadProperty(propInfo)) == (int)ObjectTypeValue.ItemTurnOver;

                if (!result.Result)
                    return RuleResult.Failure(BRATEREX.Library.Properties.Resources.ItemLink_AllowedObjectTypes);
            }

            return result;
        }

        /// <summary>
        /// Stricter than UniqueInList for Concatenation and Combine: the count includes foreign
        /// siblings too. Example: a non-foreign and a foreign link both to item 42 give
        /// UniqueInList a count of 1, which passes, but this rule counts 2 and fails, naming the To
        /// item in the message.
        /// </summary>
        private static RuleResult UniqueIDItemForUnionIntersection(object target, RuleArgs e)
        {
            RuleResult result = true;

            ItemLink item = target as ItemLink;
            if (item != null)
            {
                if (item.IDItemLinkType == (int)ItemLinkTypeValue.Concatenation || item.IDItemLinkType == (int)ItemLinkTypeValue.Combine)
                {
                    if (!item.IsForeignItemLink && (item.Parent as ItemLinkCollection).Count<ItemLink>(i => i.IDItemTo == item.IDItemTo) > 1)
                    {
                        return RuleResult.Failure(string.Format(BRATEREX.Library.Properties.Resources.ItemLink_UniqueIDItemForUnionIntersection, item.NameItemTo));
                    }
                }
            }

            return result;
        }

        private static RuleResult ValidateAmountTo(object target, RuleArgs e)
        {
            RuleResult result = true;

            ItemLink item = target as ItemLink;
            // The amount is checked only when a rate applies, the link is not foreign, and an
            // indivisible To amount was loaded. decimal.MinValue and zero are treated as "not loaded".
            if (item != null && item.HasRate && item.IndivisibleAmountTo != decimal.MinValue && item.IndivisibleAmountTo != 0 && !item.IsForeignItemLink)
            {
                // The required-value check runs first, so a missing amount reports that failure
                // and the multiple test is not reached.
                result = CommonRules.ValueRequired<decimal>(target, e);
                if (result.Result)
                {
                    var propInfo = e.PropertyInfo;
                    // AmountTo must be a whole multiple of IndivisibleAmountTo. With a step of
                    // 0.25, 1.5 passes and 1.3 fails.
                    result = ((decimal)item.ReadProperty(propInfo)) % item.IndivisibleAmountTo == 0;
                    if (!result.Result)
                        return RuleResult.Failure(string.Format(BRATEREX.Library.Properties.Resources.ItemLink_ValidateAmountError, item.IndivisibleAmountTo));
                }
            }

            return result;
        }

        /// <summary>
        /// Same as ValidateAmountTo but on the From side: it runs only with a rate, a loaded
        /// non-zero IndivisibleAmountFrom, and a non-foreign link.
        /// </summary>
        private static RuleResult ValidateAmountFrom(object target, RuleArgs e)
        {
            RuleResult result = true;

            ItemLink item = target as ItemLink;
            if (item != null && item.HasRate && item.IndivisibleAmountFrom != decimal.MinValue && item.IndivisibleAmountFrom != 0 && !item.IsForeignItemLink)
            {
                result = CommonRules.ValueRequired<decimal>(target, e);
                if (result.Result)
                {
                    var propInfo = e.PropertyInfo;
                    // AmountFrom must be a whole multiple of IndivisibleAmountFrom. With a step of
                    // 2, an amount of 6 passes and 5 fails.
                    result = ((decimal)item.ReadProperty(propInfo)) % item.IndivisibleAmountFrom == 0;
                    if (!result.Result)
                        return RuleResult.Failure(string.Format(BRATEREX.Library.Properties.Resources.ItemLink_ValidateAmountError, item.IndivisibleAmountFrom));
                }
            }

            return result;
        }

        #endregion

        #region factory methods

        /// <summary>
        /// On the server it builds the object and runs Create directly. Otherwise it hands the same
        /// criteria to the client data portal; DataPortalCreate below is the override that turns
        /// such criteria into a Create call.
        /// </summary>
        internal static ItemLink New(int idItemFrom, int idItemLinkType, int idItemTo, int idObjectTypeFrom, int idObjectTypeTo, bool hasRate, int idHierarchyRole, int position)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemLink();
                result.Create(new Criteria(idItemFrom, idItemLinkType, idItemTo, idObjectTypeFrom, idObjectTypeTo, hasRate, idHierarchyRole, position));
                return result;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Create<ItemLink>(new Criteria(idItemFrom, idItemLinkType, idItemTo, idObjectTypeFrom, idObjectTypeTo, hasRate, idHierarchyRole, position));
            }
        }

        /// <summary>
        /// Always goes through the client data portal, whatever the execution location.
        /// </summary>
        internal static System.Threading.Tasks.Task<ItemLink> NewAsync(int idItemFrom, int idItemLinkType, int idItemTo, int idObjectTypeFrom, int idObjectTypeTo, bool hasRate, int idHierarchyRole, int position)
        {
            return AvalancheX.Transport.Client.DataPortal.CreateAsync<ItemLink>(new Criteria(idItemFrom, idItemLinkType, idItemTo, idObjectTypeFrom, idObjectTypeTo, hasRate, idHierarchyRole, position));
        }

        /// <summary>
        /// Builds a link from one data row through the private DataMap constructor, which runs
        /// Fetch.
        /// </summary>
        internal static ItemLink Get(DataMap map)
        {
            return new ItemLink(map);
        }
        #endregion

        #region serialization

        /// <summary>
        /// Carries the eight arguments of New across the data portal. Setters are private, so
        /// values are fixed by the constructor. IDObjectTypeFrom is never stored on ItemLink;
        /// Create only passes it to the procedure.
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            #region properties

            private static IPropertyInfo<int> IDItemFromProperty = RegisterProperty<int>(p => p.IDItemFrom);
            public int IDItemFrom
            {
                get { return ReadProperty<int>(IDItemFromProperty); }
                private set { LoadProperty<int>(IDItemFromProperty, value); }
            }

            private static IPropertyInfo<int> IDItemLinkTypeProperty = RegisterProperty<int>(p => p.IDItemLinkType);
            public int IDItemLinkType
            {
                get { return ReadProperty<int>(IDItemLinkTypeProperty); }
                private set { LoadProperty<int>(IDItemLinkTypeProperty, value); }
            }

            private static IPropertyInfo<int> IDItemToProperty = RegisterProperty<int>(p => p.IDItemTo);
            public int IDItemTo
            {
                get { return ReadProperty<int>(IDItemToProperty); }
                private set { LoadProperty<int>(IDItemToProperty, value); }
            }

            private static IPropertyInfo<int> IDObjectTypeFromProperty = RegisterProperty<int>(p => p.IDObjectTypeFrom);
            public int IDObjectTypeFrom
            {
                get { return ReadProperty<int>(IDObjectTypeFromProperty); }
                private set { LoadProperty<int>(IDObjectTypeFromProperty, value); }
            }

            private static IPropertyInfo<int> IDObjectTypeToProperty = RegisterProperty<int>(p => p.IDObjectTypeTo);
            public int IDObjectTypeTo
            {
                get { return ReadProperty<int>(IDObjectTypeToProperty); }
                private set { LoadProperty<int>(IDObjectTypeToProperty, value); }
            }

            private static IPropertyInfo<bool> HasRateProperty = RegisterProperty<bool>(p => p.HasRate);
            public bool HasRate
            {
                get { return ReadProperty<bool>(HasRateProperty); }
                private set { LoadProperty<bool>(HasRateProperty, value); }
            }

            private static IPropertyInfo<int> IDHierarchyRoleProperty = RegisterProperty<int>(p => p.IDHierarchyRole);
            public int IDHierarchyRole
            {
                get { return ReadProperty<int>(IDHierarchyRoleProperty); }
                private set { LoadProperty<int>(IDHierarchyRoleProperty, value); }
            }

            private static IPropertyInfo<int> PositionProperty = RegisterProperty<int>(p => p.Position);
            public int Position
            {
                get { return ReadProperty<int>(PositionProperty); }
                private set { LoadProperty<int>(PositionProperty, value); }
            }
            #endregion

            public Criteria(int idItemFrom, int idItemLinkType, int idItemTo, int idObjectTypeFrom, int idObjectTypeTo, bool hasRate, int idHierarchyRole, int position)
            {
                this.IDItemFrom = idItemFrom;
                this.IDItemLinkType = idItemLinkType;
                this.IDItemTo = idItemTo;
                this.IDObjectTypeFrom = idObjectTypeFrom;
                this.IDObjectTypeTo = idObjectTypeTo;
                this.HasRate = hasRate;
                this.IDHierarchyRole = idHierarchyRole;
                this.Position = position;
            }
            #region serialization constructors

            /// <summary>
            /// Serialization constructor; the base class restores the registered values.
            /// </summary>
            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            }
            #endregion

        }
        #endregion

        #region load
        /// <summary>
        /// Serialization constructor; state is restored by the base class.
        /// </summary>
        private ItemLink(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {

        }

        private ItemLink(DataMap map)
        {
            this.Fetch(map);
        }

        /// <summary>
        /// Used by New on the server; the object is empty until Create runs.
        /// </summary>
        private ItemLink()
        {
        }

        /// <summary>
        /// Null or empty XML leaves the list unloaded, which Create tests with FieldHasValue. Every
        /// Item element at any depth becomes one entry, keyed by its IDUnit. Example: an Item with
        /// IDUnit 3, Name kg and IndivisibleAmount 0.5 yields the entry 3 → (kg, 0.5). The amount
        /// is parsed with the invariant culture, so "0.5" reads the same under any locale. A
        /// repeated IDUnit makes ToDictionary throw, and a missing attribute fails on .Value.
        /// </summary>
        private void LoadIDUnitToList(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return;

            var dict = XDocument.Parse(xml).Descendants("Item").Select(c => new
            {
                k = int.Parse(c.Attribute("IDUnit").Value),
                v = new System.Tuple<string, decimal>(c.Attribute("Name").Value, decimal.Parse(c.Attribute("IndivisibleAmount").Value, System.Globalization.CultureInfo.InvariantCulture))
            }).ToDictionary(k => k.k, v => v.v);

            LoadProperty<Dictionary<int, Tuple<string, decimal>>>(IDUnitToListProperty, dict);
        }

        /// <summary>
        /// First loads the criteria and fixed defaults (owner from the current user, not reversed,
        /// not foreign), then asks pItemLink_Create for the To item's display data and units.
        /// LoadProperty is used throughout, not the public setters.
        /// </summary>
        private void Create(Criteria criteria)
        {
            this.LoadProperty<int>(IDItemLinkTypeProperty, criteria.IDItemLinkType);
            this.LoadProperty<int>(IDOwnerProperty, ApplicationContext.User.Identity.IDOwner);
            this.LoadProperty<int>(IDItemFromProperty, criteria.IDItemFrom);
            this.LoadProperty<int>(IDObjectTypeToProperty, criteria.IDObjectTypeTo);
            this.LoadProperty<int>(IDItemToProperty, criteria.IDItemTo);
            this.LoadProperty<int>(PositionProperty, criteria.Position);
            this.LoadProperty<int>(IDHierarchyRoleProperty, criteria.IDHierarchyRole);
            this.LoadProperty<bool>(IsReversedProperty, false);
            this.LoadProperty<bool>(IsForeignItemLinkProperty, false);
            this.LoadProperty<bool>(HasRateProperty, criteria.HasRate);

            // Only the first two entries carry values. The rest pass just a SQL type and are read
            // back after Execute under an @-prefixed key, which is why the reads below use
            // "@HierarchyCategory" and so on.
            DataMap args = new DataMap(8)
            {
                { new ValueTuple<string, Type>("IDItemTo", typeof(int)), criteria.IDItemTo },
                { new ValueTuple<string, Type>("IDObjectTypeFrom", typeof(int)), criteria.IDObjectTypeFrom },
                { "HierarchyCategory", System.Data.SqlDbType.NVarChar},
                { "CodeItemTo", System.Data.SqlDbType.VarChar},
                { "NameItemTo", System.Data.SqlDbType.NVarChar},
                { new ValueTuple<string, Type>("IDUnitFrom", typeof(int)), System.Data.SqlDbType.Int},
                { new ValueTuple<string, Type>("IndivisibleAmountFrom", typeof(decimal)), System.Data.SqlDbType.Decimal},
                { "IDUnitToList", System.Data.SqlDbType.Xml},
            };

            var persister = ServiceProvider.GetService<IPersister>();
            persister.Execute("pItemLink_Create", args, -1, true);

            // Each returned value is loaded only when not null; a null leaves that field unloaded.
            if (args["@HierarchyCategory"] != null)
                this.LoadProperty<string>(HierarchyCategoryProperty, args["@HierarchyCategory"].ToString());

            if (args["@CodeItemTo"] != null)
                this.LoadProperty<string>(CodeItemToProperty, args["@CodeItemTo"].ToString());

            if (args["@NameItemTo"] != null)
                this.LoadProperty<string>(NameItemToProperty, args["@NameItemTo"].ToString());

            if (args["@IDUnitToList"] != null)
                this.LoadIDUnitToList(args["@IDUnitToList"].ToString());

            // Without a rate, the From unit, the To unit and both amounts are left unloaded.
            if (criteria.HasRate)
            {
                if (args["@IDUnitFrom"] != null)
                    this.LoadProperty<int>(IDUnitFromProperty, (int)args["@IDUnitFrom"]);

                if (args["@IndivisibleAmountFrom"] != null)
                {
                    // AmountFrom starts at one indivisible step, so it already passes
                    // ValidateAmountFrom. Example: a returned 0.5 sets both AmountFrom and
                    // IndivisibleAmountFrom to 0.5.
                    this.LoadProperty<decimal>(AmountFromProperty, (decimal)args["@IndivisibleAmountFrom"]);
                    this.LoadProperty<decimal>(IndivisibleAmountFromProperty, (decimal)args["@IndivisibleAmountFrom"]);
                }

                // The FieldHasValue check covers the case where the procedure returned no unit
                // list. The first dictionary entry supplies the default To unit, and its
                // indivisible amount becomes both AmountTo and IndivisibleAmountTo.
                if (this.FieldManager.FieldHasValue(IDUnitToListProperty) && this.IDUnitToList.Count > 0)
                {
                    this.LoadProperty<int>(IDUnitToProperty, this.IDUnitToList.First().Key);
                    this.LoadProperty<decimal>(AmountToProperty, this.IDUnitToList.First().Value.Item2);
                    this.LoadProperty<decimal>(IndivisibleAmountToProperty, this.IDUnitToList.First().Value.Item2);
                }
            }
        }

        /// <summary>
        /// Loads the row's values, then builds the unit list from the "IDUnitRoleList" column. This
        /// key differs from the IDUnitToList output that Create reads.
        /// </summary>
        private void Fetch(DataMap map)
        {
            this.FetchValues(map);

            object idUnitRoleList;
            map.TryGetValue("IDUnitRoleList", out idUnitRoleList);
            this.LoadIDUnitToList(idUnitRoleList.ToString());

            // Marks the link as stored and unchanged, so Update skips it until a property changes.
            this.MarkOld();
        }
        #endregion

        #region insert / update / delete

        /// <summary>
        /// Skips links that are unchanged, reversed, or foreign without parent permission; unlike
        /// IsReadOnly, it does not compare owners.
        /// </summary>
        internal void Update()
        {
            var parentColl = this.Parent as ItemLinkCollection;

            if (!this.IsDirty || this.IsReversed || (this.IsForeignItemLink && (parentColl == null || !(parentColl.AllowForeignLinksEdit))))
                return;

            DataMap args = new DataMap(2) { { "IDUser", ApplicationContext.User.Identity.IDUser } };
            // A new link adds an IDItemLink entry with a null value so the procedure can return
            // the generated key.
            if (this.IsNew)
                args.Add(new ValueTuple<string, Type>("IDItemLink", typeof(int)), null);

            base.Update("pItemLink_IU", args, -1, true);

            // IsNew is still true here because MarkOld runs afterwards; moving MarkOld above this
            // line would leave the new key unread.
            if (this.IsNew)
                this.LoadProperty<int>(IDItemLinkProperty, (int)args["@IDItemLink"]);

            this.MarkOld();
        }

        /// <summary>
        /// Skips links that were never stored (IsNew), unchanged links, reversed links and foreign
        /// links without parent permission. Otherwise it deletes by key through pItemLink_D.
        /// </summary>
        internal void DeleteSelf()
        {
            var parentColl = this.Parent as ItemLinkCollection;

            if (!this.IsDirty || this.IsNew || this.IsReversed || (this.IsForeignItemLink && (parentColl == null || !(parentColl.AllowForeignLinksEdit))))
                return;

            var args = new DataMap(2)
            {
                { "IDUser", ApplicationContext.User.Identity.IDUser },
                { "IDItemLink", this.ReadProperty<int>(IDItemLinkProperty) }
            };

            ServiceProvider.GetService<IPersister>().Execute("pItemLink_D", args, -1, true);
            // After the row is gone, Delete flags the object and MarkNew makes it new again. A
            // later Update then takes the insert branch, and a later DeleteSelf returns at once.
            this.Delete();
            this.MarkNew();
        }

        /// <summary>
        /// Entry point for data-portal creation; the criteria must be this class's Criteria, or the
        /// cast throws.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            this.Create((Criteria)criteria);
        }

        #endregion

    }
}
