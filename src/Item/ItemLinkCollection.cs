/*
 * Holds the links from one source item for a single link type, loads and saves them through the
 * data portal, and turns them into text. Factories build a Criteria, and Create or FetchCore copy
 * it into the collection's fields and load the ItemLinkType. FetchCore pushes that type's HasRate
 * onto fetched children, and the Add methods pass it to new links. GetSortedSets feeds both
 * ItemLinkMatch and ItemLinkName, and GetRolesFromMatch reads role codes back out of a match
 * string. For the Superior_Inferior type, GetPosition and the move methods keep a numbered order
 * of links capped at 99.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Collection-level state such as the source item, link type and flags lives in plain fields
    /// and auto-properties, so OnGetState and OnSetState must carry it across serialization by
    /// hand.
    /// </summary>
    [Serializable]
    public sealed class ItemLinkCollection : BusinessListBase<ItemLinkCollection, ItemLink>, ILogChange
    {
        #region Business Methods

        /// <summary>
        /// Holds the link type for the whole collection; int.MinValue means Create or FetchCore has
        /// not set it yet.
        /// </summary>
        private int _idItemLinkType = int.MinValue;

        private int _idItemFrom = int.MinValue;

        /// <summary>
        /// Left at int.MinValue, this makes FetchCore use the hierarchy-link procedure instead of
        /// the item or descendant ones.
        /// </summary>
        private int _idObjectTypeFrom = int.MinValue;
        /// <summary>
        /// Loaded from IDItemLinkType in Create and FetchCore; the Add methods read its HasRate, so
        /// one of those must have run first.
        /// </summary>
        private ItemLinkType _itemLinkType;
        /// <summary>
        /// Set from the criteria; a reversed fetch makes the collection read-only.
        /// </summary>
        public bool IsReversed
        {
            get; private set;
        }

        /// <summary>
        /// Optional list of target item types, taken from the criteria and passed with it to the
        /// fetch; it is null when the caller gives none.
        /// </summary>
        public int[] IDItemTypeToList
        {
            get; private set;
        }

        /// <summary>
        /// Splits the non-foreign links into three ordered groups for the summaries. Links whose
        /// target type is ItemSet or ItemBOM go to sets, links with a hierarchy role go to
        /// hierarchyItems, and others gets what remains after removing both. The queries are
        /// deferred, so they run when the callers enumerate them.
        /// </summary>
        private void GetSortedSets(out IOrderedEnumerable<ItemLink> sets, out IOrderedEnumerable<ItemLink> hierarchyItems, out IOrderedEnumerable<ItemLink> others)
        {
            sets = this.Where(t => t.IsForeignItemLink == false).Where(i => i.IDObjectTypeTo == (int)ObjectTypeValue.ItemSet || i.IDObjectTypeTo == (int)ObjectTypeValue.ItemBOM).OrderBy(i => i.IDObjectTypeTo).ThenBy(i => i.CodeItemTo);
            hierarchyItems = this.Where(t => t.IsForeignItemLink == false).Where(i => i.IDHierarchyRole != Int32.MinValue).OrderBy(i => i.IDHierarchyRole).ThenBy(i => i.CodeItemTo);
            others = this.Where(t => t.IsForeignItemLink == false).Except(sets).Except(hierarchyItems).OrderBy(i => i.IDObjectTypeTo).ThenBy(i => i.CodeItemTo);
        }

        /// <summary>
        /// Builds a compact code string with no spaces around the separator: set codes alone, then
        /// "role:code" for hierarchy links, then "objecttype:code" for the rest, each prefix looked
        /// up in its dial by ID. For a Concatenation type with set S1, a link to A with role code R
        /// and a link to B of type code T, the result is "S1|R:A|T:B". An empty collection gives an
        /// empty string.
        /// </summary>
        public string ItemLinkMatch()
        {
            string summary = string.Empty;
            if (this.Count == 0)
                return summary;

            IDial dialHierarchyRole = ToolSupport.GetDial("HierarchyRole");
            IDial dialObjectItemType = ToolSupport.GetDial("ObjectItemType");
            IOrderedEnumerable<ItemLink> sets, hierarchyItems, others;
            this.GetSortedSets(out sets, out hierarchyItems, out others);

            string[] setSummary = sets.Select(i => i.CodeItemTo).ToArray();
            string[] hierarchySummary = hierarchyItems.Select(i => new { str = dialHierarchyRole.GetEntry("ID", i.IDHierarchyRole).Code + ":" + i.CodeItemTo }).Select(s => s.str).ToArray();
            string[] otherSummary = others.Select(i => new { str = dialObjectItemType.GetEntry("ID", i.IDObjectTypeTo).Code + ":" + i.CodeItemTo }).Select(s => s.str).ToArray();

            List<string> summaries = new List<string>(setSummary.Concat(hierarchySummary).Concat(otherSummary));
            summary = string.Join(GetSeparatorByItemLinkType(false), summaries);

            return summary;
        }

        /// <summary>
        /// Reverses ItemLinkMatch for roles. It splits on any of the three separators, keeps the
        /// trimmed text before ':', drops parts that are not HierarchyRole codes and returns the
        /// distinct entry values. For "R:A|S1|R:B" the parts give "R", "S1", "R"; if only R is a
        /// role code, the result holds its one value. Because it splits on every separator, it can
        /// read a string built for any link type.
        /// </summary>
        public static int[] GetRolesFromMatch(string match)
        {
            IDial dialHierarchyRole = ToolSupport.GetDial("HierarchyRole");
            return match.Split(CodeSeparators).Select(c => c.Split(':')[0].Trim()).ToArray().Where(c => dialHierarchyRole.GetEntry("Code", c) != null).Select(c => (int)dialHierarchyRole.GetEntry("Code", c).Value).Distinct().ToArray();
        }

        /// <summary>
        /// GetSeparatorByItemLinkType relies on this order: index 0 for Concatenation, 1 for
        /// Combine, 2 for every other type.
        /// </summary>
        private static char[] CodeSeparators = new char[]
        {
            '|', '&', ',',
        };

        /// <summary>
        /// Uses the same grouping and order as ItemLinkMatch, but joins the bare target names with
        /// the spaced separator, such as " | " for Concatenation.
        /// </summary>
        public string ItemLinkName()
        {
            string summary = string.Empty;
            if (this.Count == 0)
                return summary;

            IOrderedEnumerable<ItemLink> sets, hierarchyItems, others;
            this.GetSortedSets(out sets, out hierarchyItems, out others);

            string[] setSummary = sets.Select(i => i.NameItemTo).ToArray();
            string[] hierarchyItemsSummary = hierarchyItems.Select(i => i.NameItemTo).ToArray();
            string[] otherSummary = others.Select(i => i.NameItemTo).ToArray();

            List<string> summaries = new List<string>(setSummary.Concat(hierarchyItemsSummary).Concat(otherSummary));
            summary = string.Join(GetSeparatorByItemLinkType(true), summaries);

            return summary;
        }

        /// <summary>
        /// withSpaces only matters for Concatenation and Combine, giving "|" or " | " and "&amp;"
        /// or " &amp; "; every other type returns ", " either way.
        /// </summary>
        private string GetSeparatorByItemLinkType(bool withSpaces)
        {
            switch (this.IDItemLinkType)
            {
                case (int)ItemLinkTypeValue.Concatenation:
                    return !withSpaces ? CodeSeparators[0].ToString() : " " + CodeSeparators[0] + " ";

                case (int)ItemLinkTypeValue.Combine:
                    return !withSpaces ? CodeSeparators[1].ToString() : " " + CodeSeparators[1] + " ";

                default: return CodeSeparators[2] + " ";
            }
        }

        /// <summary>
        /// Checks every link, foreign ones included; passing int.MinValue matches links that have
        /// no role.
        /// </summary>
        public bool ItemLinkHasRole(int idHierarchyRole)
        {
            return this.Any(i => i.IDHierarchyRole == idHierarchyRole);
        }

        /// <summary>
        /// The setter writes the new type into each child only when the value changes; ItemLinkType
        /// keeps the object loaded at create or fetch time.
        /// </summary>
        public int IDItemLinkType
        {
            get { return this._idItemLinkType; }

            internal set
            {
                if (!this._idItemLinkType.Equals(value))
                {
                    this._idItemLinkType = value;
                    foreach (ItemLink item in this)
                    {
                        item.IDItemLinkType = value;
                    }
                }
            }
        }

        /// <summary>
        /// A change is copied into each child link, so existing links and links added through
        /// AddNewItemTo share one source item.
        /// </summary>
        public int IDItemFrom
        {
            get { return this._idItemFrom; }

            internal set
            {
                if (!this._idItemFrom.Equals(value))
                {
                    this._idItemFrom = value;
                    foreach (ItemLink item in this)
                    {
                        item.IDItemFrom = value;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the two setters above, a change stays on the collection and is not copied to the
        /// children. It still sets the source type that AddNewItemTo gives new links.
        /// </summary>
        public int IDObjectTypeFrom
        {
            get { return this._idObjectTypeFrom; }

            internal set
            {
                if (!this._idObjectTypeFrom.Equals(value))
                {
                    this._idObjectTypeFrom = value;
                }
            }
        }

        /// <summary>
        /// Only stored and carried through serialization in this class.
        /// </summary>
        public bool AllowForeignLinksEdit
        {
            get; set;
        }

        public ItemLinkType ItemLinkType
        {
            get { return _itemLinkType; }
        }

        /// <summary>
        /// Fixed to LogType.Action for the ILogChange contract, whatever the collection holds.
        /// </summary>
        public LogType LogType { get { return LogType.Action; } }

        /// <summary>
        /// Gives the next free position for a new Superior_Inferior link: the highest position
        /// among non-foreign links plus one, capped at 99. With positions 3 and 7 it returns 8, and
        /// with no such links it returns 1. At 99 it returns 99 again, so two links can share the
        /// last place. Other link types get int.MinValue, meaning no position.
        /// </summary>
        private int GetPosition()
        {
            if (_idItemLinkType != (int)ItemLinkTypeValue.Superior_Inferior)
                return int.MinValue;

            int maxLinkPosition = 0;
            if (this.Count(itemLink => !itemLink.IsForeignItemLink) > 0)
                maxLinkPosition = this.Where(itemLink => !itemLink.IsForeignItemLink).Max(itemLink => itemLink.Position);

            if (maxLinkPosition < 99)
                return maxLinkPosition += 1;

            return maxLinkPosition;
        }

        /// <summary>
        /// Unlike the AddNewItemTo overloads, the source item and type come from the arguments, not
        /// from the collection. The link type, rate flag and next position still come from the
        /// collection, and the new link has no hierarchy role.
        /// </summary>
        public object AddNewItemLink(int idItemFrom, int idObjectTypeFrom, int idItemTo, int idObjectTypeTo)
        {
            ItemLink child = ItemLink.New(idItemFrom, this._idItemLinkType, idItemTo, idObjectTypeFrom, idObjectTypeTo, this.ItemLinkType.HasRate, int.MinValue, GetPosition());
            this.Add(child);
            return child;
        }

        /// <summary>
        /// Uses the collection's source item and type; int.MinValue as the role keeps the link out
        /// of the hierarchy group in GetSortedSets.
        /// </summary>
        public object AddNewItemTo(int idItemTo, int idObjectTypeTo)
        {
            ItemLink child = ItemLink.New(this._idItemFrom, this._idItemLinkType, idItemTo, this._idObjectTypeFrom, idObjectTypeTo, this.ItemLinkType.HasRate, int.MinValue, GetPosition());
            this.Add(child);
            return child;
        }

        /// <summary>
        /// Works like the two-argument overload but sets a hierarchy role, which places the link
        /// among the hierarchy items in the summaries.
        /// </summary>
        public object AddNewItemTo(int idItemTo, int idObjectTypeTo, int idHierarchyRole)
        {
            ItemLink child = ItemLink.New(this._idItemFrom, this._idItemLinkType, idItemTo, this._idObjectTypeFrom, idObjectTypeTo, this.ItemLinkType.HasRate, idHierarchyRole, GetPosition());
            this.Add(child);
            return child;
        }

        /// <summary>
        /// Only Superior_Inferior links can move. Moving up needs a position above both zero and
        /// the lowest position; moving down needs a position below the highest and below 99. Min
        /// and Max here look at all links, foreign ones included. With positions 1, 2 and 3, link 2
        /// can move either way, 1 cannot move up and 3 cannot move down.
        /// </summary>
        public bool CanMoveItemPositionByOne(ItemLink item, bool up)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (_idItemLinkType == (int)ItemLinkTypeValue.Superior_Inferior)
            {
                if (!up || (item.Position <= this.Min(i => i.Position) || item.Position <= 0))
                {
                    if (up)
                        return false;

                    if (item.Position >= this.Max(i => i.Position))
                        return false;

                    return item.Position < 99;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps the item with its neighbour: non-foreign links at the target position shift back
        /// by one, then the item moves. The neighbours change first because the test compares
        /// against the item's old position. With A at 1 and B at 2, moving B up puts A at 2 and B
        /// at 1. If no link holds the target position, only the item moves.
        /// </summary>
        public void MoveItemPositionByOne(ItemLink item, bool up)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Throws with no message whenever the check fails, including for link types that have
            // no positions.
            if (!this.CanMoveItemPositionByOne(item, up))
                throw new InvalidOperationException();

            if (up)
            {
                foreach (ItemLink i in this.Where(i => !i.IsForeignItemLink))
                {
                    if (i.Position == item.Position - 1)
                    {
                        i.Position += 1;
                    }
                }

                item.Position -= 1;
                return;
            }

            foreach (ItemLink i in this.Where(i => !i.IsForeignItemLink))
            {
                if (i.Position == item.Position + 1)
                {
                    i.Position -= 1;
                }
            }

            item.Position += 1;
        }

        #endregion // Business Methods

        #region Factory Methods

        /// <summary>
        /// Creates an empty collection that is neither read-only nor reversed; no children are
        /// loaded.
        /// </summary>
        public static ItemLinkCollection New(int idItemLinkType, int idItemFrom, int idObjectTypeFrom, int[] idItemTypeToList = null)
        {
            return New(new Criteria(idItemLinkType, idItemFrom, idObjectTypeFrom, false, false, idItemTypeToList));
        }

        /// <summary>
        /// Always goes through DataPortal, unlike New, which builds the collection in-process on
        /// the client.
        /// </summary>
        public static Task<ItemLinkCollection> NewAsync(int idItemLinkType, int idItemFrom, int idObjectTypeFrom, int[] idItemTypeToList = null)
        {
            return DataPortal.CreateAsync<ItemLinkCollection>(new Criteria(idItemLinkType, idItemFrom, idObjectTypeFrom, false, false, idItemTypeToList));
        }

        /// <summary>
        /// On the client, Create builds the collection in-process with no portal call; elsewhere
        /// DataPortal.Create does the work.
        /// </summary>
        private static ItemLinkCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                ItemLinkCollection result = new ItemLinkCollection();
                result.Create(criteria);
                return result;
            }

            return DataPortal.Create<ItemLinkCollection>(criteria);
        }

        /// <summary>
        /// Asynchronous fetch that reports through the callback; this overload never sends a target
        /// type list.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemLinkCollection>> callback, int idItemLinkType, int idItemFrom, int idObjectTypeFrom, bool isReadOnly, bool isReversed)
        {
            DataPortal.BeginFetch<ItemLinkCollection>(new Criteria(idItemLinkType, idItemFrom, idObjectTypeFrom, isReadOnly, isReversed, null), callback);
        }

        public static ItemLinkCollection Get(int idItemLinkType, int idItemFrom, int idObjectTypeFrom, bool isReadOnly, bool isReversed, int[] idItemTypeToList = null)
        {
            return Get(new Criteria(idItemLinkType, idItemFrom, idObjectTypeFrom, isReadOnly, isReversed, idItemTypeToList));
        }

        public static Task<ItemLinkCollection> GetAsync(int idItemLinkType, int idItemFrom, int idObjectTypeFrom, bool isReadOnly, bool isReversed, int[] idItemTypeToList = null)
        {
            return DataPortal.FetchAsync<ItemLinkCollection>(new Criteria(idItemLinkType, idItemFrom, idObjectTypeFrom, isReadOnly, isReversed, idItemTypeToList));
        }

        /// <summary>
        /// Follows the same split as New: on the client Fetch runs in-process, otherwise
        /// DataPortal.Fetch is used.
        /// </summary>
        private static ItemLinkCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                ItemLinkCollection result = new ItemLinkCollection();
                result.Fetch(criteria);
                return result;
            }

            return DataPortal.Fetch<ItemLinkCollection>(criteria);
        }

        private static Task<ItemLinkCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemLinkCollection>(criteria);
        }

        #endregion // Factory Methods

        #region Constructors

        private ItemLinkCollection()
        { /* require use of factory methods */ }

        private ItemLinkCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* nothing to do */ }

        /// <summary>
        /// Carries the create and fetch arguments as registered properties. Its setters are
        /// private, so a Criteria cannot change after its constructor runs.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {

            public int IDItemLinkType
            {
                get { return ReadProperty<int>(IDItemLinkTypeProperty); }
                private set { LoadProperty(IDItemLinkTypeProperty, value); }
            }

            public int IDItemFrom
            {
                get { return ReadProperty<int>(IDItemFromProperty); }
                private set { LoadProperty(IDItemFromProperty, value); }
            }

            public int IDObjectTypeFrom
            {
                get { return ReadProperty<int>(IDObjectTypeFromProperty); }
                private set { LoadProperty(IDObjectTypeFromProperty, value); }
            }

            /// <summary>
            /// IsReadOnly and IsReversed both make a fetched collection read-only.
            /// </summary>
            public bool IsReadOnly
            {
                get { return ReadProperty<bool>(IsReadonlyProperty); }
                private set { LoadProperty(IsReadonlyProperty, value); }
            }

            public bool IsReversed
            {
                get { return ReadProperty<bool>(IsReversedProperty); }
                private set { LoadProperty(IsReversedProperty, value); }
            }

            public int[] IDItemTypeToList
            {
                get { return ReadProperty<int[]>(IDItemTypeToListProperty); }
                private set { LoadProperty(IDItemTypeToListProperty, value); }
            }

            private static IPropertyInfo<int> IDItemLinkTypeProperty = RegisterProperty<int>(p => p.IDItemLinkType);
            private static IPropertyInfo<int> IDItemFromProperty = RegisterProperty<int>(p => p.IDItemFrom);
            private static IPropertyInfo<int> IDObjectTypeFromProperty = RegisterProperty<int>(p => p.IDObjectTypeFrom);
            private static IPropertyInfo<bool> IsReadonlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            private static IPropertyInfo<bool> IsReversedProperty = RegisterProperty<bool>(p => p.IsReversed);
            private static IPropertyInfo<int[]> IDItemTypeToListProperty = RegisterProperty<int[]>(p => p.IDItemTypeToList);

            public Criteria(int idItemLinkType, int idItemFrom, int idObjectTypeFrom, bool isReadOnly, bool isReversed, int[] idItemTypeToList)
            {
                this.IDItemLinkType = idItemLinkType;
                this.IDItemFrom = idItemFrom;
                this.IDObjectTypeFrom = idObjectTypeFrom;
                this.IsReadOnly = isReadOnly;
                this.IsReversed = isReversed;
                this.IDItemTypeToList = idItemTypeToList;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { /* nothing to do */ }
        }

        #endregion // Constructors

        #region Serialization

        /// <summary>
        /// Saves the state the base class does not, under names that OnSetState must read back
        /// exactly; renaming a key on one side only loses that value.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("IsReversed", this.IsReversed);
            info.AddValue("IDItemTypeToList", this.IDItemTypeToList);
            info.AddValue("_idItemLinkType", _idItemLinkType);
            info.AddValue("_idItemFrom", _idItemFrom);
            info.AddValue("_idObjectTypeFrom", _idObjectTypeFrom);
            info.AddValue("AllowForeignLinksEdit", AllowForeignLinksEdit);
            info.AddValue("_itemLinkType", _itemLinkType);
        }

        /// <summary>
        /// Each value is read only if its name was saved, so a missing entry leaves the field at
        /// its default, such as int.MinValue for the IDs. Fields are assigned directly, so the
        /// setters never copy values to the children here.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            var fieldData = info.GetNameSet();
            if (fieldData.Contains("IsReversed"))
            {
                this.IsReversed = info.GetValue<bool>("IsReversed");
            }
            if (fieldData.Contains("IDItemTypeToList"))
            {
                this.IDItemTypeToList = info.GetValue<int[]>("IDItemTypeToList");
            }
            if (fieldData.Contains("_idItemLinkType"))
            {
                _idItemLinkType = info.GetValue<int>("_idItemLinkType");
            }
            if (fieldData.Contains("_idItemFrom"))
            {
                _idItemFrom = info.GetValue<int>("_idItemFrom");
            }
            if (fieldData.Contains("_idObjectTypeFrom"))
            {
                _idObjectTypeFrom = info.GetValue<int>("_idObjectTypeFrom");
            }
            if (fieldData.Contains("AllowForeignLinksEdit"))
            {
                AllowForeignLinksEdit = info.GetValue<bool>("AllowForeignLinksEdit");
            }
            if (fieldData.Contains("_itemLinkType"))
            {
                _itemLinkType = info.GetValue<ItemLinkType>("_itemLinkType");
            }
        }

        #endregion // Serialization

        #region Data Access

        /// <summary>
        /// Sets up an empty collection from the criteria. The ID must be stored before
        /// ItemLinkType.Get, because IDItemLinkType reads that field. The criteria's IsReadOnly is
        /// not applied here.
        /// </summary>
        private void Create(Criteria criteria)
        {
            this._idItemLinkType = criteria.IDItemLinkType;
            this._idItemFrom = criteria.IDItemFrom;
            this._idObjectTypeFrom = criteria.IDObjectTypeFrom;
            this.IsReversed = criteria.IsReversed;

            this._itemLinkType = ItemLinkType.Get(this.IDItemLinkType);
            this.IDItemTypeToList = criteria.IDItemTypeToList;
        }

        /// <summary>
        /// Passes ItemLink.Get as the factory that turns each DataMap row into a child.
        /// </summary>
        private void Fetch(ItemLinkCollection.Criteria criteria)
        {
            this.FetchCore(criteria, ItemLink.Get);
        }

        #endregion

        #region LinqSearch

        /// <summary>
        /// Copies the criteria into the fields, picks a procedure, loads the children, then loads
        /// the link type and copies its HasRate to every child. An unset source type (int.MinValue)
        /// uses pItemHierarchyLink_S. ItemTurnOver, ItemBOM and ItemSet use pItemLink_S, and any
        /// other type uses pItemLinkDescendant_S.
        /// </summary>
        private void FetchCore(Criteria criteria, Func<DataMap, ItemLink> getChild)
        {
            this._idItemLinkType = criteria.IDItemLinkType;
            this._idItemFrom = criteria.IDItemFrom;
            this._idObjectTypeFrom = criteria.IDObjectTypeFrom;
            this.IsReversed = criteria.IsReversed;
            this.IDItemTypeToList = criteria.IDItemTypeToList;

            int[] itemTypes = { (int)ObjectTypeValue.ItemTurnOver, (int)ObjectTypeValue.ItemBOM, (int)ObjectTypeValue.ItemSet };

            string procName = string.Empty;

            if (IDObjectTypeFrom == int.MinValue)
                procName = "pItemHierarchyLink_S";
            else if (itemTypes.Contains(_idObjectTypeFrom))
                procName = "pItemLink_S";
            else
                procName = "pItemLinkDescendant_S";

            // base.Fetch receives the whole criteria along with the procedure name and child
            // factory.
            base.Fetch(procName, criteria, getChild);
            this._itemLinkType = VELVITO.Library.Item.ItemLinkType.Get(this.IDItemLinkType);

            foreach (ItemLink item in this)
            {
                item.HasRate = this._itemLinkType.HasRate;
            }

            // Set last, after the children are loaded and given HasRate; a reversed fetch is
            // read-only even when IsReadOnly was false.
            base.IsReadOnly = criteria.IsReadOnly || criteria.IsReversed;
        }

        #endregion

        #region Update

        /// <summary>
        /// Deleted links are removed from storage before the remaining ones are saved. The deleted
        /// list is then cleared, so a second Update does not delete them again. All of this runs
        /// inside CollectionChangedBatch, which is disposed when the block ends.
        /// </summary>
        internal void Update()
        {
            using (this.CollectionChangedBatch())
            {
                foreach (ItemLink item in this.DeletedList)
                {
                    item.DeleteSelf();
                }
                this.DeletedList.Clear();

                foreach (ItemLink item in this)
                {
                    item.Update();
                }
            }
        }

        #endregion

        #region DataPortal partial methods

        private void DataPortalCreate(Criteria criteria)
        {
            this.Create(criteria);
        }

        /// <summary>
        /// The criteria must be this class's Criteria; any other object fails the cast.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            this.Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Runs Update inside a transaction scope from the service provider. Complete is called
        /// only after every delete and update succeeds, so an exception skips it.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();
                ctx.Complete();
            }
        }

        #endregion // DataPortal partial methods

    }

}
