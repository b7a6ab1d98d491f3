/*
 * Represents one text of an item for one text type and one language. It is built either from a
 * DataMap row or as an empty entry for a text type taken from the ItemTextTypeX dial. Get(DataMap)
 * fills the values through Fetch and marks the object old. Get(idItem, idTextType, idLanguage)
 * copies the text type's name and icon from the dial and starts with an empty text. Update writes
 * the object through pItemText_IUD only when its own fields changed, then marks it old again.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;
using static AvalancheX.ApplicationContext;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemText : BusinessBase<ItemText>, ILogChange
    {
        #region Business Properties
        /// <summary>
        /// IDItem carries Key metadata. Its setter is internal so the owning collection can push a
        /// new item id into every child.
        /// </summary>
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new PropertyMetadata.Key());
        public int IDItem
        {
            get => ReadProperty(IDItemProperty);
            internal set => SetProperty(IDItemProperty, value);
        }

        private static readonly IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
        public int IDTextType
        {
            get => ReadProperty(IDTextTypeProperty);
            set => SetProperty(IDTextTypeProperty, value);
        }

        /// <summary>
        /// Changes to Text are recorded through LogHistory under "ITEMTEXT". Each history entry is
        /// paired with IDTextType and the ItemTextTypeX dial.
        /// </summary>
        private static readonly IPropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text,
            new LogHistory("ITEMTEXT", null, (IDTextTypeProperty, "ItemTextTypeX")));
        public string Text
        {
            get => ReadProperty(TextProperty);
            set => SetProperty(TextProperty, value);
        }

        /// <summary>
        /// The name and icon describe the text type and are excluded from both insert and update.
        /// They are filled when the object is loaded and are never written back.
        /// </summary>
        private static readonly IPropertyInfo<string> TextTypeNameProperty = RegisterProperty<string>(p => p.TextTypeName,
            new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        public string TextTypeName
        {
            get => ReadProperty(TextTypeNameProperty);
            set => SetProperty(TextTypeNameProperty, value);
        }

        private static readonly IPropertyInfo<string> TextTypeIconProperty = RegisterProperty<string>(p => p.TextTypeIcon,
            new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));
        public string TextTypeIcon
        {
            get => ReadProperty(TextTypeIconProperty);
            set => SetProperty(TextTypeIconProperty, value);
        }

        /// <summary>
        /// There is no public setter, so the language is fixed when the object is loaded, either by
        /// the constructor or by the fetch from a DataMap.
        /// </summary>
        private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
        public int IDLanguage => ReadProperty(IDLanguageProperty);

        #endregion

        #region ILogChange

        public LogType LogType => LogType.ItemText;

        #endregion

        protected override void AddBusinessRules()
        {

        }

        internal static ItemText Get(DataMap map)
        {
            return new ItemText(map);
        }

        internal static ItemText Get(int idItem, int idTextType, int idLanguage)
        {
            // The constructor reads Name and Icon from this entry. idTextType must therefore match
            // an entry of the ItemTextTypeX dial that is a DialEntry.
            var itemTextType = ToolSupport.GetDial("ItemTextTypeX").GetEntry("ID", idTextType) as DialEntry;
            return new ItemText(idItem, idTextType, idLanguage, itemTextType);
        }

        private ItemText(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private ItemText(DataMap map) { Fetch(map); }

        private ItemText() { }

        /// <summary>
        /// Builds a text that has no stored row yet. Text starts as an empty string rather than
        /// null, so the collection's text properties return "" for a fresh entry.
        /// </summary>
        private ItemText(int idItem, int idTextType, int idLanguage, DialEntry itemTextType) : this()
        {
            LoadProperty(IDItemProperty, idItem);
            LoadProperty(IDTextTypeProperty, idTextType);
            LoadProperty(TextTypeNameProperty, itemTextType.Name);
            LoadProperty(TextTypeIconProperty, itemTextType.Icon);
            LoadProperty(TextProperty, string.Empty);
            LoadProperty(IDLanguageProperty, idLanguage);

            // MarkOld makes the new entry count as existing and unchanged. Update skips it unless
            // a property is changed afterwards.
            MarkOld();
        }

        private void Create(DataMap map)
        {
            FetchValues(map);
        }

        /// <summary>
        /// Fetch differs from Create only in calling MarkOld, so fetched rows start unchanged.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Called for each child by ItemTextCollection.Update. IsDirty reflects the object as a
        /// whole, while IsSelfDirty reflects only its own fields, so a dirty object with no changes
        /// of its own is marked old without being written. MarkOld after the write keeps a second
        /// call from writing again.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty) return;

            if (IsSelfDirty)
                base.Update("pItemText_IUD");

            MarkOld();
        }

        #region Criteria
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Business Properties

            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            public int IDItem
            {
                get => ReadProperty(IDItemProperty);
                private set => LoadProperty(IDItemProperty, value);
            }

            private static readonly IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
            public int IDTextType
            {
                get => ReadProperty(IDTextTypeProperty);
                private set => LoadProperty(IDTextTypeProperty, value);
            }

            private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
            public int IDLanguage
            {
                get => ReadProperty(IDLanguageProperty);
                private set => LoadProperty(IDLanguageProperty, value);
            }

            #endregion

            public Criteria(int idItem, int idTextType, int idLanguage)
            {
                IDItem = idItem;
                IDTextType = idTextType;
                IDLanguage = idLanguage;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        #endregion
    }
}
