using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using System;

// ReSharper disable SwitchStatementMissingSomeCases
// ReSharper disable PartialMethodWithSinglePart

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Detailed text comments assigned specific pre-defined
    /// usage (for example: internal calls and so forth).
    /// </summary>
    /// <inheritdoc cref="BusinessBase{T}" />
    /// <summary>
    /// Initializes a new <see cref="T:VELVITO.Library.Contact.PartnerText" /> instance.
    /// </summary>
    [Serializable]
    public sealed partial class PartnerText : BusinessBase<PartnerText>
    {
        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        /// <summary>
        /// ID_CONTACT
        /// </summary>
        /// <value>The id contact.</value>
        public int IDContact
        {
            get => ReadProperty(IDContactProperty);
            // The setter is internal so that only the owning collection can point a text at a
            // contact; LoadProperty sets the value without marking the object dirty.
            internal set => LoadProperty(IDContactProperty, value);
        }

        private static readonly IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);

        /// <summary>
        /// ID_TEXT_TYPE
        /// </summary>
        /// <value>The id text type.</value>
        public int IDTextType
        {
            get => ReadProperty(IDTextTypeProperty);
            set => SetProperty(IDTextTypeProperty, value);
        }

        private static readonly IPropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text);

        /// <summary>
        /// TEXT
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get => ReadProperty(TextProperty);
            set => SetProperty(TextProperty, value);
        }

        /// <summary>
        /// Insert(false) and Update(false) keep this value out of the insert and update statements,
        /// so it is only read when the row is loaded and edits to it are never written back.
        /// </summary>
        private static readonly IPropertyInfo<string> TextTypeNameProperty = RegisterProperty<string>(p => p.TextTypeName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// TEXT_TYPE_NAME
        /// </summary>
        /// <value>The text type name.</value>
        public string TextTypeName
        {
            get => ReadProperty(TextTypeNameProperty);
            set => SetProperty(TextTypeNameProperty, value);
        }

        /// <summary>
        /// Like TextTypeName, this is load-only: it is excluded from insert and update, so setting
        /// it changes only the in-memory object.
        /// </summary>
        private static readonly IPropertyInfo<string> TextTypeIconProperty = RegisterProperty<string>(p => p.TextTypeIcon, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// TEXT_TYPE_ICON
        /// </summary>
        /// <value>The text type icon.</value>
        public string TextTypeIcon
        {
            get => ReadProperty(TextTypeIconProperty);
            set => SetProperty(TextTypeIconProperty, value);
        }

#pragma warning disable SA1124 // Do not use regions

        #region Business Methods

#pragma warning restore SA1124 // Do not use regions

        protected override void AddBusinessRules()
        {
        }

        /// <summary>
        /// Gets VECTON_PartnerText details from DataMap object.
        /// </summary>
        /// <param name="map">Data map object containing field values.</param>
        internal static PartnerText Get(DataMap map)
        {
            return new PartnerText(map);
        }

        #endregion Business Methods

        private PartnerText(DataMap map)
        {
            // Fetch marks the object old after loading, so a freshly read row is not seen as a
            // pending change and is not written back by Update.
            Fetch(map);
        }

        private PartnerText()
        {
            /* Require the use of MobileFormatter */
        }

        private PartnerText(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        internal void Update()
        {
            // Clean objects are skipped, so saving a collection issues one call per changed text,
            // not one per row.
            if (!IsDirty)
            {
                return;
            }

            DataMap map = new DataMap
            {
                { "IDOwner", ApplicationContext.User.Identity.IDOwner }
            };

            // One procedure serves insert, update and delete; the object's state picks the action,
            // and IDOwner is sent with every call.
            Update("pPartnerText_IUD", map);
            // MarkOld after the write resets IsDirty, so a second save of the same object is a
            // no-op.
            MarkOld();
        }
    }
}
