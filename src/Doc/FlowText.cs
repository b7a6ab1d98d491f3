/*
 * Holds an editable text of a given text type attached to a flow, either read from a DataMap row
 * or built empty for a flow and text type. Both ways leave the object marked old, so it is treated
 * as an existing row, and MarkNew lets callers in the assembly mark it new instead. Update writes
 * through "pFlowText_IUD" only when the object's own fields have changed and then marks it old
 * again, while UpdateBatch only marks it old without any database call.
 */
namespace VELVITO.Library.Doc {
    using System;
    using System.Linq.Expressions;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.ObjectLogging;
    using AvalancheX.Data;
    using AvalancheX.Transport;
    using System.Runtime.Serialization;
    using AvalancheX.Business.FieldManager;

    [Serializable]
    public sealed class FlowText : BusinessBase<FlowText>, ILogChange {

        #region Constructors

        private FlowText(DataMap map) {
            Fetch(map);
        }

        private FlowText() { }

        /// <summary>
        /// Starts with empty text rather than null and marks the object old, so a later edit makes
        /// it dirty as an existing row unless MarkNew is called.
        /// </summary>
        private FlowText(int idFlow, int idTextType) :
            this() {
            LoadProperty(IDFlowProperty, idFlow);
            LoadProperty(IDTextTypeProperty, idTextType);
            LoadProperty(TextProperty, string.Empty);
            this.MarkOld();
        }

        private FlowText(SerializationInfo info, StreamingContext context) :
            base(info, context) { }

        #endregion

        #region Constants, Fields, Properties

        /// <summary>
        /// Pairs a flow id with a text type id.
        /// </summary>
        [Serializable]
        private sealed class Criteria :
            CriteriaBase<Criteria> {

            #region Constructors

            public Criteria(int idFlow, int idTextType) {
                IDFlow = idFlow;
                IDTextType = idTextType;
            }

            private Criteria(SerializationInfo info, StreamingContext context) :
                base(info, context) { }

            #endregion

            #region Constants, Fields, Properties

            private static IPropertyInfo<int> IDFlowProperty =
                RegisterProperty<int>(p => p.IDFlow);

            private static IPropertyInfo<int> IDTextTypeProperty =
                RegisterProperty<int>(p => p.IDTextType);

            public int IDTextType {
                get { return ReadProperty(IDTextTypeProperty); }
                private set { LoadProperty(IDTextTypeProperty, value); }
            }

            public int IDFlow {
                get { return ReadProperty(IDFlowProperty); }
                private set { LoadProperty(IDFlowProperty, value); }
            }

            #endregion

        }

        private static IPropertyInfo<int> IDFlowProperty =
            RegisterProperty<int>(p => p.IDFlow);

        public int IDFlow {
            get { return ReadProperty(IDFlowProperty); }
            internal set { LoadProperty(IDFlowProperty, value); }
        }

        private static IPropertyInfo<int> IDTextTypeProperty =
            RegisterProperty<int>(p => p.IDTextType);

        public int IDTextType {
            get { return ReadProperty(IDTextTypeProperty); }
            set { SetProperty(IDTextTypeProperty, value); }
        }

        private static IPropertyInfo<string> TextProperty =
            RegisterProperty<string>(p => p.Text);

        public string Text {
            get { return ReadProperty(TextProperty); }
            set { SetProperty(TextProperty, value); }
        }

        /// <summary>
        /// Loaded with the row for display but, through Insert(false) and Update(false), marked as
        /// not written on insert or update.
        /// </summary>
        private static IPropertyInfo<string> TextTypeNameProperty =
            RegisterProperty<string>(p => p.TextTypeName,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        public string TextTypeName {
            get { return ReadProperty(TextTypeNameProperty); }
            set { SetProperty(TextTypeNameProperty, value); }
        }

        /// <summary>
        /// Same metadata as TextTypeName: read with the row, marked as not written.
        /// </summary>
        private static IPropertyInfo<string> TextTypeIconProperty =
            RegisterProperty<string>(p => p.TextTypeIcon,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        public string TextTypeIcon {
            get { return ReadProperty(TextTypeIconProperty); }
            set { SetProperty(TextTypeIconProperty, value); }
        }

        public LogType LogType {
            // Groups change logging for texts under the Doc category.
            get { return LogType.Doc; }
        }

        #endregion

        #region Factory Methods

        internal void MarkNew() {
            // Exposes the base MarkNew to callers in the assembly, for example to turn an empty
            // text from Get(idFlow, idTextType) into one to be inserted.
            base.MarkNew();
        }

        #endregion

        internal static FlowText Get(DataMap map) {
            return new FlowText(map);
        }

        internal static FlowText Get(int idFlow, int idTextType) {
            // Builds the empty text in memory only; nothing is read from the database.
            return new FlowText(idFlow, idTextType);
        }

        #region Data Access

        /// <summary>
        /// No validation rules are added, so any text value is accepted.
        /// </summary>
        protected override void AddBusinessRules() { }

        private void Fetch(DataMap map) {
            // Fills the properties from the row, then marks the object old so freshly loaded data
            // is not treated as new or changed.
            this.FetchValues(map);
            this.MarkOld();
        }

        internal void Update() {            
            // IsDirty gates the whole step; the stored procedure runs only when IsSelfDirty shows
            // the object's own fields changed, but the object is marked old in either case.
            if (IsDirty) {
                if (IsSelfDirty) {
                    Update("pFlowText_IUD");
                }
                this.MarkOld();
            }
        }

        /// <summary>
        /// Child Update
        /// </summary>
        internal void UpdateBatch() {
            // Since the Row has been inserted or updated as part of a batch,
            // we can safely mark the object as old.
            this.MarkOld();
        }

        #endregion

    }
}
