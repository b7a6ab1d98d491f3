/*
 * Holds one node of an object's attribute tree, with a per-object Selected flag. Rows whose
 * IDParent is int.MinValue act as top-level nodes: their icon follows Collapsed, their report
 * columns are blank and Selected cannot be written. Nodes are built from a data row through Get,
 * which the collection uses as its child loader. After loading, a node is marked old, so only
 * later edits count as dirty. Update then writes the Selected state through the
 * pObjectAttributeTree_IUD procedure.
 */
#region using

using System;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

using BRATEREX.Library.Properties;

#endregion

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ObjectAttributeTree : AvalancheX.Tools.TreeBase<ObjectAttributeTree>
    {
        #region Properties

        /// <summary>
        /// The owning collection's IDObject setter copies its value into this property on every
        /// child.
        /// </summary>
        private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
            set { SetProperty(IDObjectProperty, value); }
        }

        /// <summary>
        /// Registered with Insert(false) and Update(false) metadata, and exposed here only through
        /// a getter that substitutes defaults.
        /// </summary>
        private static IPropertyInfo<string> IDIconProperty = RegisterProperty<string>(p => p.IDIcon,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string IDIcon
        {
            get
            {
                // Top-level nodes ignore the stored icon, and the icon they show changes with
                // Collapsed.
                if (this.IDParent.Equals(int.MinValue))
                {
                    if (!Collapsed)
                        return "ID:8103";
                    return "ID:8100";
                }

                // A null or empty stored icon falls back to a fixed icon, so a non-top-level node
                // always returns a non-empty value.
                var iconId = ReadProperty(IDIconProperty);
                if (!string.IsNullOrEmpty(iconId)) return iconId;
                return "ID:7447";
            }
        }

        private static IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected, Resources.PositionTree_Selected);
        public bool Selected
        {
            get { return ReadProperty(SelectedProperty); }
            set { SetProperty(SelectedProperty, value); }
        }

        public string NameReport
        {
            get
            {
                if (IDParent.Equals(int.MinValue))
                    return string.Empty;
                return Name;
            }
        }

        /// <summary>
        /// A top-level node returns an empty string; any other node maps Selected to the localized
        /// Yes or No text.
        /// </summary>
        public string SelectedReport
        {
            get
            {
                if (IDParent.Equals(int.MinValue))
                    return string.Empty;

                if (!Selected) return Resources.No;
                return Resources.Yes;
            }
        }

        /// <summary>
        /// Selected becomes read-only on top-level nodes; this method returns true for every other
        /// property name.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            base.CanWriteProperty(propertyName);

            if (propertyName == nameof(Selected))
                return !IDParent.Equals(int.MinValue);
            return true;
        }

        #endregion

        #region Business Rules

        protected override void AddBusinessRules()
        {

        }

        #endregion

        /// <summary>
        /// Passed as a method group to the collection's fetch, which calls it once per returned
        /// row.
        /// </summary>
        internal static ObjectAttributeTree Get(DataMap map)
        {
            return new ObjectAttributeTree(map);
        }
        private ObjectAttributeTree() { }
        private ObjectAttributeTree(DataMap map)
        {
            Fetch(map);
        }
        private ObjectAttributeTree(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// MarkOld runs after the values are loaded, so a freshly fetched node is not dirty and
        /// Update skips it.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Returns early when nothing is dirty. The node writes its own row only when IsSelfDirty
        /// is set, and it sends IDObject, Selected, its own ID as IDAttribute, and the current
        /// user. MarkOld then resets the state, so calling Update twice without edits writes only
        /// once.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty) return;

            if (IsSelfDirty)
            {
                var values = new DataMap
                {
                    {(DataMapping)"IDObject", IDObject},
                    {(DataMapping)"Selected", Selected},
                    {(DataMapping)"IDAttribute", ID},
                    {(DataMapping)"IDUser", ApplicationContext.User.Identity.IDUser}
                };
                Update(ApplicationContext.DefaultConnectionStringCode, "pObjectAttributeTree_IUD", -1, true, new DataMapping[0], values);
            }

            MarkOld();
        }
    }
}
