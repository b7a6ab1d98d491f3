/*
 * Holds the typed free-text entries attached to one document and saves them in a single batch. For
 * a positive document id the collection loads the existing texts. For any other id it builds one
 * blank entry for each type in the DocTextTypeX dial. Edits go through SetDocText, which changes a
 * text while SuppressReadOnly is switched on. Saving collects every dirty entry into a DataTable,
 * runs one batch procedure inside a transaction scope, and then marks each sent entry old.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using static AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class DocText : BusinessBase<DocText>, ObjectLogging.ILogChange
    {
        /// <summary>
        /// The text type of a note (see <see cref="IDDocTextType"/>).
        /// </summary>
        public const int Note = IDDocTextType.Note;

        /// <summary>
        /// This setter uses LoadProperty, unlike the public setters below, which use SetProperty.
        /// DocTextCollection.IDDoc calls it to keep each child in step with the collection.
        /// </summary>
        protected static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc
        {
            get
            {
                return ReadProperty(IDDocProperty);
            }
            internal set
            {
                LoadProperty(IDDocProperty, value);
            }
        }

        protected static IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
        public int IDTextType
        {
            get
            {
                return ReadProperty(IDTextTypeProperty);
            }
            set
            {
                SetProperty(IDTextTypeProperty, value);
            }
        }

        /// <summary>
        /// Text carries the history-logging metadata, keyed by IDDoc and the text type. The type
        /// refers to the same DocTextTypeX dial that the constructors and the collection read.
        /// </summary>
        protected static IPropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text, new ObjectLogging.LogHistory("DOCTEXT", IDDocProperty, (IDTextTypeProperty, "DocTextTypeX")));
        public string Text
        {
            get
            {
                return ReadProperty(TextProperty);
            }
            set
            {
                SetProperty(TextProperty, value);
            }
        }

        /// <summary>
        /// Name and icon are not among the columns the collection's batch save sends. Only the
        /// document id, the type id and the text are sent.
        /// </summary>
        protected static IPropertyInfo<string> TextTypeNameProperty = RegisterProperty<string>(p => p.TextTypeName, new Insert(false), new Update(false));
        public string TextTypeName
        {
            get
            {
                return ReadProperty(TextTypeNameProperty);
            }
            set
            {
                SetProperty(TextTypeNameProperty, value);
            }
        }

        protected static IPropertyInfo<string> TextTypeIconProperty = RegisterProperty<string>(p => p.TextTypeIcon, new Insert(false), new Update(false));
        public string TextTypeIcon
        {
            get
            {
                return ReadProperty(TextTypeIconProperty);
            }
            set
            {
                SetProperty(TextTypeIconProperty, value);
            }
        }

        public ObjectLogging.LogType LogType => ObjectLogging.LogType.System;

        // Construction

        protected override void AddBusinessRules()
        {
        }

        internal static DocText Get(DataMap map)
        { 
            return new DocText(map);
        }

        internal static DocText Get(int idDoc, int idTextType)
        {
            return new DocText(idDoc, idTextType);
        }

        internal static DocText Get(int idDoc, int idTextType, string textTypeName, string textTypeIcon)
        {
            return new DocText(idDoc, idTextType, textTypeName, textTypeIcon);
        }

        private DocText(DataMap map)
        {
            Fetch(map);
        }

        private DocText() { }

        /// <summary>
        /// Looks the type up in the DocTextTypeX dial by ID. If no entry matches or the entry is
        /// not a DialEntry, e is null and reading e.Name throws a NullReferenceException.
        /// </summary>
        private DocText(int idDoc, int idTextType) : this()
        {
            LoadProperty(IDDocProperty, idDoc);
            LoadProperty(IDTextTypeProperty, idTextType);
            var e = ToolSupport.GetDial("DocTextTypeX").GetEntry("ID", idTextType) as DialEntry;
            LoadProperty(TextTypeNameProperty, e.Name);
            LoadProperty(TextTypeIconProperty, e.Icon);
            // Text starts as an empty string, never null. A first SetDocText with null or empty
            // text therefore finds no change and returns false. MarkOld then makes the blank entry
            // count as existing rather than new.
            LoadProperty(TextProperty, string.Empty);
            MarkOld();
        }

        /// <summary>
        /// Takes name and icon from the caller, so no dial lookup happens. The collection uses this
        /// overload while it walks the dial itself.
        /// </summary>
        private DocText(int idDoc, int idTextType, string textTypeName, string textTypeIcon) : this()
        {
            LoadProperty(IDDocProperty, idDoc);
            LoadProperty(IDTextTypeProperty, idTextType);
            LoadProperty(TextTypeNameProperty, textTypeName);
            LoadProperty(TextTypeIconProperty, textTypeIcon);
            LoadProperty(TextProperty, string.Empty);
            MarkOld();
        }

        private DocText(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// The IUD procedure runs only when this entry's own fields changed. Once the dirty check
        /// passes, the entry is marked old either way.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
                return;

            if (IsSelfDirty)
                Update("pDocText_IUD");

            MarkOld();
        }

        /// <summary>
        /// The collection's batch procedure has already written this entry, so only the state is
        /// reset here.
        /// </summary>
        internal void UpdateBatch()
        {
            MarkOld();
        }
    }

    [Serializable]
    public sealed class DocTextCollection : BusinessListBase<DocTextCollection, DocText>, ObjectLogging.ILogChange
    {
        /// <summary>
        /// int.MinValue marks a collection whose document id was never set; Fetch replaces it with
        /// the id from the criteria.
        /// </summary>
        int _idDoc = int.MinValue;
        public int IDDoc
        {
            get
            {
                return _idDoc;
            }
            internal set
            {
                // Children are rewritten only on a real change, so assigning the same id again
                // touches no entry.
                if (!_idDoc.Equals(value))
                {
                    _idDoc = value;

                    foreach (var dt in this)
                        dt.IDDoc = _idDoc;
                }
            }
        }

        public ObjectLogging.LogType LogType => ObjectLogging.LogType.System;

        /// <summary>
        /// Returns true only when the stored text actually changed. Null counts as empty, so
        /// replacing "" with null returns false. Only the first entry of the given type is
        /// considered. A type with no entry throws InvalidOperationException.
        /// </summary>
        public bool SetDocText(int idDocTextType, string text)
        {
            var dt = this.FirstOrDefault(p => p.IDTextType == idDocTextType);
            if (dt != null)
            {
                if (text == null)
                    text = string.Empty;

                if (dt.Text != text)
                {
                    // The previous SuppressReadOnly value is captured so that the StateBlock's
                    // second action can restore it when the using block ends.
                    var srp = dt.SuppressReadOnly;

                    // Inhibit StateDirty OnTextChange!
                    using (new StateBlock(() => dt.SuppressReadOnly = true, () => dt.SuppressReadOnly = srp))
                        dt.Text = text;

                    return true;
                }
            }
            else
                throw new InvalidOperationException();

            return false;
        }

        /// <summary>
        /// Unlike SetDocText, an unknown type does not throw here; the result stays the empty
        /// string.
        /// </summary>
        public string GetDocText(int idDocTextType)
        {
            string res = string.Empty;

            var dt = this.FirstOrDefault(p => p.IDTextType == idDocTextType);
            if (dt != null)
                res = dt.Text;

            return res;
        }
        // Construction

        private DocTextCollection() { }
        private DocTextCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// _idDoc is a plain field, not a registered property, so it is written to and read from
        /// the serialization state here. Without this pair the id would not survive a trip through
        /// the data portal.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue(nameof(_idDoc), _idDoc);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            _idDoc = info.GetValue<int>(nameof(_idDoc));
        }

        /// <summary>
        /// In this asynchronous variant the fetch always goes through DataPortal.BeginFetch, and
        /// the result arrives in the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<DocTextCollection>> callback, int idDoc)
        {
            DataPortal.BeginFetch<DocTextCollection>(new Criteria(idDoc), callback);
        }

        public static DocTextCollection Get(int idDoc)
        {
            return Get(new Criteria(idDoc));
        }

        private static DocTextCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var col = new DocTextCollection();
                col.Fetch(criteria);

                return col;
            }

            return DataPortal.Fetch<DocTextCollection>(criteria);
        }

        private void Fetch(Criteria criteria)
        {
            _idDoc = criteria.IDDoc;

            // Only positive ids are read from the database. An id of 0, a negative id or
            // int.MinValue produces a blank set instead. Example: idDoc 0 with three dial entries
            // gives three entries, each with IDDoc 0, empty text and that entry's name and icon.
            if (criteria.IDDoc > 0)
            {
                Fetch("pDocText_S", criteria, DocText.Get);
            }
            else
            {
                // Execute locally create an empty Collection
                foreach (DialEntry d in ToolSupport.GetDial("DocTextTypeX"))
                {
                    Add(DocText.Get(_idDoc,
                                            d.ID,
                                            d.Name,
                                            d.Icon
                                            )
                        );
                }
            }
        }

        internal void Update()
        {
            if (!IsDirty)
                return;

            DataTable dt = new DataTable("dtObjectText");
            dt.Columns.Add("IDObject", typeof(int));
            dt.Columns.Add("IDType", typeof(int));
            dt.Columns.Add("Text", typeof(string));

            // Dirty entries are captured once in an array, so the rows sent are exactly the ones
            // marked old afterwards.
            DocText[] dta = this.Where(p => p.IsDirty).ToArray();

            foreach (var d in dta)
                dt.Rows.Add(d.IDDoc, d.IDTextType, d.Text);

            // If the collection is dirty but none of its entries is, the table stays empty and no
            // procedure is called.
            if (dt.Rows.Count > 0)
            {
                var ep = ServiceProvider.GetService<IPersister>();

                // The whole table goes in one call under the DocTextTable key. The IDObject column
                // holds IDDoc and the IDType column holds IDTextType.
                DataMap map = new DataMap() { { "DocTextTable", dt } };
                ep.Execute("pDocText_Batch_IUD", map);

                foreach (var d in dta)
                    d.UpdateBatch();
            }
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Complete is reached only if Update returns normally. If Update throws, the scope is
            // disposed without being completed.
            using (var tsf = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();
                tsf.Complete();
            }
        }

        [Serializable]
        class Criteria : CriteriaBase<Criteria>
        {
            protected static IPropertyInfo<int> IDDocProperty
                = RegisterProperty<int>(p => p.IDDoc);

            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                private set { LoadProperty(IDDocProperty, value); }
            }

            public Criteria(int idDoc)
            {
                IDDoc = idDoc;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

    }
}
