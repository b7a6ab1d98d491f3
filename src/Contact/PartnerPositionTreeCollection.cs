/*
 * Holds all position tree items of one contact as a flat list and loads them through the data
 * portal, building each row with PartnerPositionTree.Get. Items call back into the collection to
 * clear sibling selections under a unique root. PartnerTypeVisibility shows only the roots, and
 * their children, whose object type lists match the given IDs. The contact ID is kept in a field,
 * pushed into every item when it changes, and carried through serialization by OnGetState and
 * OnSetState.
 */
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using AvalancheX;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class PartnerPositionTreeCollection : TreeCollectionBase<PartnerPositionTreeCollection, PartnerPositionTree>
    {
        #region Properties registration

        /// <summary>
        /// int.MinValue stays here until a contact ID is assigned.
        /// </summary>
        private int _idContact = int.MinValue;

        #endregion

        #region Business Properties and Methods

        public int IDContact
        {
            get { return _idContact; }
            set
            {
                // Only a changed value is pushed down, so assigning the same ID leaves the items
                // untouched.
                if (!_idContact.Equals(value))
                {
                    _idContact = value;
                    foreach (var c in this)
                        c.IDContact = _idContact;
                }
            }
        }

        #endregion

        #region Business Methods

        internal void Unselect(int idParent)
        {
            // Scans the flat list for the item whose ID is idParent, and only when that item
            // IsUnique are its selected children unselected. The scan stops once the parent is
            // found. A parent that is not unique, or not present, leaves all selections as they
            // are.
            foreach (var gc in this)
                if (gc.ID.Equals(idParent) && gc.IsUnique)
                {
                    foreach (var g in this)
                        if (g.Selected)
                            if (g.IDParent.Equals(idParent))
                                g.Unselect();
                    break;
                }
        }

        public void PartnerTypeVisibility(List<int> idObjectType)
        {
            if (Count <= 0)
                return;

            foreach (var c in this)
            {
                var idParent = c.IDParent;
                // Only roots are tested; their children take the root's result below instead of
                // being checked against their own lists.
                if (idParent.Equals(int.MinValue))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(c.IDObjectType);
                    var isVisible = false;
                    int value;
                    foreach (XmlNode n in xmlDoc.SelectNodes("/IDList/ID"))
                    {
                        // An empty ID element, as in the default list from IDObjectType, becomes
                        // int.MinValue, so such a root stays hidden unless idObjectType contains
                        // int.MinValue. Example: a root listing 3 and 7 with idObjectType [7]
                        // becomes visible at the second ID.
                        value = !string.IsNullOrEmpty(n.InnerText) ? int.Parse(n.InnerText) : int.MinValue;
                        if (idObjectType.Contains(value))
                        {
                            isVisible = true;
                            break;
                        }
                    }

                    c.IsVisible = isVisible;

                    // The items GetChildItems returns for this root get the same visibility, and
                    // PartnerPositionTree.Update then skips writing those that are hidden.
                    var children = GetChildItems(c.ID);
                    foreach (var inner in children)
                        inner.IsVisible = isVisible;
                }
            }

        }

        #endregion

        #region Factory Methods

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties registration

            private static readonly IPropertyInfo<int> IDContactProperty =
                RegisterProperty<int>(p => p.IDContact);

            #endregion

            #region Factory Methods

            public Criteria(int idContact)
            {
                IDContact = idContact;
            }

            /// <param name="info">Serialized object information</param>
            /// <param name="context">Streaming context</param>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }

            #endregion

            #region Business Properties

            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            #endregion
        }

        /// <summary>
        ///     Fetches the collection of the given contact.
        /// </summary>
        /// <param name="idContact">Value for the criteria property.</param>
        public static PartnerPositionTreeCollection Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }

        /// <summary>
        ///     Fetches the collection for the given <see cref="Criteria" /> object.
        /// </summary>
        /// <param name="criteria">The criteria of the fetch.</param>
        private static PartnerPositionTreeCollection Get(Criteria criteria)
        {
            // On the server the collection is filled in place; anywhere else the request goes
            // through the data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PartnerPositionTreeCollection col = new PartnerPositionTreeCollection();
                col.Fetch(criteria);
                return col;
            }
            return DataPortal.Fetch<PartnerPositionTreeCollection>(criteria);
        }

        /// <summary>
        ///     Fetches the collection of the given contact and passes it to the callback.
        /// </summary>
        /// <param name="callback">Result method, called when the task finished and the result is ready. </param>
        /// <param name="idContact">Value for the criteria property. </param>
        public static void Get(EventHandler<DataPortalResult<PartnerPositionTreeCollection>> callback, int idContact)
        {
            // Returns at once, and the callback later receives the fetch result.
            DataPortal.BeginFetch<PartnerPositionTreeCollection>(new Criteria(idContact), callback);
        }

        /// <summary>
        ///     Fetches the collection of the given contact asynchronously.
        /// </summary>
        /// <param name="idContact">Value for the criteria property.</param>
        public static Task<PartnerPositionTreeCollection> GetAsync(int idContact)
        {
            return DataPortal.FetchAsync<PartnerPositionTreeCollection>(new Criteria(idContact));
        }

        #endregion

        #region Constructors

        private PartnerPositionTreeCollection()
        {
        }

        /// <param name="info">Serialized object information</param>
        /// <param name="context">Streaming context</param>
        private PartnerPositionTreeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #endregion

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idContact", _idContact);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // The presence check lets state that lacks this entry still load, leaving the field at
            // int.MinValue.
            if (info.GetNameSet().Contains("_idContact"))
                _idContact = info.GetValue<int>("_idContact");
        }

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            // Filters by contact and by the current user's owner ID. Each returned row becomes one
            // item through PartnerPositionTree.Get, which marks it old.
            var map = new DataMap(2);
            map.Add("IDContact", criteria.IDContact);
            map.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);

            Fetch("pPartnerPositionTree_S", map, PartnerPositionTree.Get);
        }

        public void Update()
        {
            // Exposes the base UpdateCore to callers outside the class.
            UpdateCore();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria) criteria);
        }

        #endregion

        /// <summary>
        /// Supplies the same row factory the fetch uses, so items the base class builds from data
        /// are also created marked old.
        /// </summary>
        protected override Func<DataMap, PartnerPositionTree> GetGetChildMethod()
        {
            return PartnerPositionTree.Get;
        }
    }
}
