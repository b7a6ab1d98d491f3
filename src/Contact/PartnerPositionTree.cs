/*
 * Represents one item of a contact's position tree. Items whose IDParent is int.MinValue are
 * roots, and the rest are positions under a root; all of them sit flat in a
 * PartnerPositionTreeCollection, which each item reaches through Parent. Selecting a position asks
 * that collection to clear sibling selections when the parent is unique. Whether Selected may be
 * written depends on the object type list that an item owns or inherits from its parents. On save,
 * only dirty, visible items send their selection state to the database.
 */
using AvalancheX;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using XmlConvert = System.Xml.XmlConvert;
using System.Xml.Linq;
using BRATEREX.Library.Properties;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Tools;

namespace VELVITO.Library.Contact
{
    /// <summary>
    ///     Tree item of a contact position, grouped under its partner type.
    /// </summary>
    [Serializable]
    public sealed class PartnerPositionTree : TreeBase<PartnerPositionTree>
    {
        #region Properties registration

        private static readonly IPropertyInfo<int> IDPositionProperty =
            RegisterProperty<int>(p => p.IDPosition);

        private static readonly IPropertyInfo<int> IDContactProperty =
            RegisterProperty<int>(p => p.IDContact);

        /// <summary>
        /// Holds an XML list of IDList with ID children, which IDObjectType, IsIDObjectType and the
        /// collection's PartnerTypeVisibility all read.
        /// </summary>
        private static readonly IPropertyInfo<string> IDObjectTypeProperty =
            RegisterProperty<string>(p => p.IDObjectType, new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<bool> IsUniqueProperty =
            RegisterProperty<bool>(p => p.IsUnique, new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<int> PositionSortProperty =
            RegisterProperty<int>(p => p.PositionSort, new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        private static readonly IPropertyInfo<bool> SelectedProperty =
            RegisterProperty<bool>(p => p.Selected, Resources.PositionType_Selected);

        private static readonly IPropertyInfo<bool> IsVisibleProperty =
            RegisterProperty<bool>(p => p.IsVisible, new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false),
                new PropertyMetadata.TrackStatus(false, false, false));

        #endregion

        #region Business Properties and Methods

        /// <summary>
        ///     Returns the list type value.
        /// </summary>
        public int IDPosition => ReadProperty<int>(IDPositionProperty);

        public int IDContact
        {
            get { return ReadProperty<int>(IDContactProperty); }
            internal set { LoadProperty<int>(IDContactProperty, value); }
        }

        /// <summary>
        /// When nothing is stored, returns an IDList holding one empty ID element instead of null
        /// or an empty string, so callers can always load it as XML. The collection reads that
        /// empty ID as int.MinValue.
        /// </summary>
        public string IDObjectType =>
            string.IsNullOrEmpty(ReadProperty<string>(IDObjectTypeProperty))
                ? new XDocument(
                        new XElement("IDList",
                            new XElement("ID")))
                    .ToString()
                : ReadProperty<string>(IDObjectTypeProperty);

        public bool IsUnique => ReadProperty<bool>(IsUniqueProperty);

        public int PositionSort => ReadProperty<int>(PositionSortProperty);

        public bool Selected
        {
            get { return ReadProperty(SelectedProperty); }
            set
            {
                // Roots are skipped. For a child, the collection first clears every selected
                // sibling under the same parent when that parent IsUnique, and only then is the
                // new value set. This also runs for false. Example: under unique root 5 item A is
                // selected; setting B to true unselects A, then selects B.
                if (IDParent != int.MinValue)
                    (Parent as PartnerPositionTreeCollection).Unselect(IDParent);

                SetProperty(SelectedProperty, value);
            }
        }

        public bool IsVisible
        {
            get { return ReadProperty(IsVisibleProperty); }
            set { SetProperty(IsVisibleProperty, value); }
        }

        public string IDIcon
        {
            get
            {
                // Roots get one of two icons depending on Collapsed, and every non-root item gets
                // the same icon.
                if (IDParent.Equals(int.MinValue))
                {
                    if (!Collapsed)
                        return "ID:8103";
                    return "ID:8100";
                }
                return "ID:7447";
            }
        }

        #endregion

        #region Business Methods

        /// <summary>
        /// Lets the collection clear the flag without the Selected setter, which would call back
        /// into the collection's Unselect and recurse.
        /// </summary>
        internal void Unselect()
        {
            SetProperty(SelectedProperty, false);
        }

        public override bool CanWriteProperty(string propertyName)
        {
            if (!base.CanWriteProperty(propertyName)) return false;

            switch (propertyName)
            {
                case nameof(Selected):
                    // Roots can never be selected. An item whose own or inherited list contains
                    // 3020 is writable only if the base check also allows the name SUPPLIER.
                    if (IDParent.Equals(int.MinValue)) return false;
                    if (IsIDObjectType(3020) && !base.CanWriteProperty("SUPPLIER")) return false;
                    break;
            }
            return true;
        }

        private bool IsIDObjectType(int idObjectType)
        {
            // Reads the raw stored value, so the empty default built by IDObjectType is never
            // parsed here. If no ID matches, the check moves up through the parent found in the
            // collection and returns false at a root or when that parent is missing.
            var idObjectTypeXml = ReadProperty(IDObjectTypeProperty);
            if (!string.IsNullOrEmpty(idObjectTypeXml) &&
                XDocument.Parse(idObjectTypeXml).Descendants("ID").Any(i => XmlConvert.ToInt32(i.Value) == idObjectType)) return true;
            var idParent = IDParent;
            if (idParent.Equals(int.MinValue)) return false;
            var c = Parent as PartnerPositionTreeCollection;
            var p = c?.GetItem(idParent);
            return p != null && p.IsIDObjectType(idObjectType);
        }

        #endregion

        #region Factory Methods

        protected override void AddBusinessRules()
        {

        }

        #endregion

        #region Constructors

        private PartnerPositionTree()
        {
            Code = "PartnerPositionTree";
        }

        internal static PartnerPositionTree Get(DataMap map) => new PartnerPositionTree(map);

        /// <summary>
        /// MarkOld makes an item built from fetched data count as existing rather than new.
        /// </summary>
        private PartnerPositionTree(DataMap map) : base(map)
        {
            Code = "PartnerPositionTree";
            MarkOld();
        }

        private PartnerPositionTree(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #endregion

        #region Data Access

        protected override void Update()
        {
            // A dirty item that is hidden is not written but is still marked old, so its change
            // will not be saved later.
            if (!IsDirty) return;
            if (IsVisible)
            {
                var map = new DataMap(5);
                map.Add(nameof(IDContact), IDContact);
                map.Add(nameof(IDPosition), IDPosition);
                map.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
                map.Add("IDUser", ApplicationContext.User.Identity.IDUser);
                map.Add(nameof(Selected), Selected);


                Update("pPartnerPositionTree_IUD", map);
            }
            MarkOld();
        }

        #endregion
    }
}
