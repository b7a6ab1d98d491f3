/*
 * Holds a serializable tree of selectable hierarchy items, where subclasses fix both the
 * collection type T and the item type C. A nested criteria object carries a catalog ID, a
 * hierarchy role ID and an optional filter ID. ItemData turns the items whose IsSelected is true
 * into new ItemData records. GetParentItems follows IDParent links upward inside this same
 * collection, and OnIsSelectablePropertyChanged passes a change notice on to every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Tools;
using System.Runtime.Serialization;

namespace VELVITO.Library.Item
{
    [Serializable]
    public abstract class HierarchySelectBaseCollection<T, C> : TreeCollectionBase<T, C>, IHierarchySelectBaseCollection
                                                            where T : HierarchySelectBaseCollection<T, C>
                                                            where C : HierarchySelectBase<C>
    {
        #region CriteriaBase

        [Serializable]
        protected class HierarchySelectBaseCriteria : CriteriaBase<HierarchySelectBaseCollection<T, C>.HierarchySelectBaseCriteria>
        {
            /// <summary>
            /// These registered properties back the criteria values; with private setters, they can
            /// only be set through the constructor.
            /// </summary>
            private static readonly IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);
            private static readonly IPropertyInfo<int> IDHierarchyRoleProperty = RegisterProperty<int>(p => p.IDHierarchyRole);
            private static readonly IPropertyInfo<int> IDHierarchyFilterProperty = RegisterProperty<int>(p => p.IDHierarchyFilter);

            public int IDCatalog
            {
                get { return ReadProperty<int>(IDCatalogProperty); }
                private set { LoadProperty<int>(IDCatalogProperty, value); }
            }

            public int IDHierarchyRole
            {
                get { return ReadProperty<int>(IDHierarchyRoleProperty); }
                private set { LoadProperty<int>(IDHierarchyRoleProperty, value); }
            }

            public int IDHierarchyFilter
            {
                get { return ReadProperty<int>(IDHierarchyFilterProperty); }
                private set { LoadProperty<int>(IDHierarchyFilterProperty, value); }
            }

            /// <summary>
            /// When no filter is given, int.MinValue marks it as absent, the same marker
            /// GetParentItems reads as "no parent" in IDParent.
            /// </summary>
            public HierarchySelectBaseCriteria(int idCatalog, int idHierarchyRole, int idHierarchyFilter = int.MinValue)
            {
                IDCatalog = idCatalog;
                IDHierarchyRole = idHierarchyRole;
                IDHierarchyFilter = idHierarchyFilter;
            }

            #region Serialization

            /// <summary>
            /// The base constructor restores the registered property values, so no extra state
            /// needs reading here.
            /// </summary>
            protected HierarchySelectBaseCriteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }

            #endregion
        }

        #endregion

        #region Constructor / Deconstructor

        protected HierarchySelectBaseCollection()
        { }

        #region Serialization

        protected HierarchySelectBaseCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #endregion

        #region Properties

        public virtual List<ItemData> ItemData
        {
            get
            {
                // Each get builds a new list, so adding to or removing from it leaves the
                // collection unchanged.
                var list = new List<ItemData>();
                var selectedItems = this.Where(t => t.IsSelected);
                foreach(HierarchySelectBase<C> item in selectedItems)
                    list.Add(new ItemData(item.ID, item.IDParent, item.IDObjectType, item.IDCatalog, item.IDHierarchyRole, item.IDHierarchyType, item.HierarchySelectBaseCode,
                                          item.Name, item.FullCode, item.FullName, item.IDIcon, int.MinValue));
                return list;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Recursion returns the nearest parent first, then its parent, until an item whose
        /// IDParent is int.MinValue. Example: item 5 with parent 3, item 3 with parent 1, and item
        /// 1 a root gives [3, 1]; a root item gives an empty array.
        /// </summary>
        internal C[] GetParentItems(C childItem)
        {
            var parentItemList = new List<C>();
            if(childItem.IDParent != int.MinValue)
            {
                // First throws InvalidOperationException if the parent ID is not present in this
                // collection.
                var parentItem = this.First(i => i.ID == childItem.IDParent);
                parentItemList.Add(parentItem);
                parentItemList.AddRange(GetParentItems(parentItem));
            }
            return parentItemList.ToArray();
        }

        internal void OnIsSelectablePropertyChanged()
        {
            using(var enumerator = GetEnumerator())
                while(enumerator.MoveNext())
                    enumerator.Current.OnIsSelectablePropertyChanged();
        }

        /// <summary>
        /// This explicit implementation lets callers holding only the interface reach the internal
        /// method.
        /// </summary>
        void IHierarchySelectBaseCollection.OnIsSelectablePropertyChanged() => OnIsSelectablePropertyChanged();

        #endregion
    }
}
