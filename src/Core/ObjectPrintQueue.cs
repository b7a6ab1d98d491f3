/*
 * Represents one print queue entry, tied to an object and a print template code, whose only
 * changeable data is its state and state note. Instances are built only from a DataMap through the
 * internal Get, which loads all values and marks the entry as old. Most fields have only a getter
 * and are registered with Insert or Update metadata set to false. The state and note have private
 * setters that go through SetProperty. UpdateState and UpdateStateAsync persist a new state
 * through ObjectPrintQueueStateUpdate and then mirror it locally via SetState.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectPrintQueue : BusinessBase<ObjectPrintQueue>
    {
        /// <summary>
        /// Holds an object ID and a template code as registered properties, set once by its
        /// constructor.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            private static IPropertyInfo<string> PrintTemplateCodeProperty = RegisterProperty<string>(p => p.PrintTemplateCode);

            public int IDObject
            {
                get { return ReadProperty(IDObjectProperty); }
                private set { LoadProperty(IDObjectProperty, value); }
            }

            public string PrintTemplateCode
            {
                get { return ReadProperty(PrintTemplateCodeProperty); }
                private set { LoadProperty(PrintTemplateCodeProperty, value); }
            }

            public Criteria(int idObject, string printTemplateCode)
            {
                IDObject = idObject;
                PrintTemplateCode = printTemplateCode;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }

        // ctor
        private ObjectPrintQueue(DataMap map)
        {
            // Construction and loading happen together, so an instance made this way is already
            // filled and marked old.
            Fetch(map);
        }

        private ObjectPrintQueue()
        {
        }

        private ObjectPrintQueue(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        // props
        private static IPropertyInfo<int> IDObjectPrintQueueProperty = RegisterProperty<int>(p => p.IDObjectPrintQueue, new PropertyMetadata.Key());
        /// <summary>
        /// Key of the entry. It has no setter and gets its value only from the DataMap load.
        /// UpdateState sends it to identify the entry to change.
        /// </summary>
        public int IDObjectPrintQueue
        {
            get { return ReadProperty(IDObjectPrintQueueProperty); }
        }

        private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject, new PropertyMetadata.Update(false));
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
        }

        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, Resources.ObjectPrintQueue_IDObjectType, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        private static IPropertyInfo<string> PrintTemplateCodeProperty = RegisterProperty<string>(p => p.PrintTemplateCode, Resources.ObjectPrintQueue_PrintTemplateCode, new PropertyMetadata.Update(false));
        public string PrintTemplateCode
        {
            get { return ReadProperty(PrintTemplateCodeProperty); }
        }

        private static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch, new PropertyMetadata.Update(false));
        public int IDBranch
        {
            get { return ReadProperty(IDBranchProperty); }
        }

        private static IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, Resources.ObjectPrintQueue_IDUserCreate, new PropertyMetadata.Update(false));
        public int IDUserCreate
        {
            get { return ReadProperty(IDUserCreateProperty); }
        }

        private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.ObjectPrintQueue_CreateTime, new PropertyMetadata.Update(false));
        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }

        private static IPropertyInfo<string> IDDescriptionProperty = RegisterProperty<string>(p => p.IDDescription, Resources.ObjectPrintQueue_IDDescription, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string IDDescription
        {
            get { return ReadProperty(IDDescriptionProperty); }
        }

        /// <summary>
        /// TrackStatus metadata and a SetProperty-based setter set the two state fields apart from
        /// the rest. They are the only properties here with setters.
        /// </summary>
        private static IPropertyInfo<int> IDPrintQueueStateProperty = RegisterProperty<int>(p => p.IDPrintQueueState, Resources.ObjectPrintQueue_IDPrintQueueState, new PropertyMetadata.TrackStatus(false, true, true));
        public int IDPrintQueueState
        {
            get { return ReadProperty(IDPrintQueueStateProperty); }
            private set { SetProperty(IDPrintQueueStateProperty, value); }
        }

        private static IPropertyInfo<string> StateNoteProperty = RegisterProperty<string>(p => p.StateNote, Resources.ObjectPrintQueue_StateNote, new PropertyMetadata.Insert(false), new PropertyMetadata.TrackStatus(false, true, true));
        public string StateNote
        {
            get { return ReadProperty(StateNoteProperty); }
            private set { SetProperty(StateNoteProperty, value); }
        }

        /// <summary>
        /// IDObject and IDObjectType must have a value, judged by CommonRules.ValueRequired, and
        /// PrintTemplateCode is checked with StringRequired.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDObjectProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDObjectTypeProperty);
            ValidationRules.AddRule(CommonRules.StringRequired, PrintTemplateCodeProperty);
        }

        /// <summary>
        /// Changes only the in-memory values and sends nothing to storage. UpdateState is the path
        /// that also persists the change.
        /// </summary>
        public void SetState(int idPrintQueueState, string stateNote)
        {
            IDPrintQueueState = idPrintQueueState;
            StateNote = stateNote;
        }

        /// <summary>
        /// The command runs first and the local values change only after it returns. If it throws,
        /// this object keeps its old state and note.
        /// </summary>
        public void UpdateState(int idPrintQueueState, string stateNote)
        {
            ObjectPrintQueueStateUpdate.Execute(IDObjectPrintQueue, idPrintQueueState, stateNote);
            SetState(idPrintQueueState, stateNote);
        }
        /// <summary>
        /// Same order as UpdateState: the local values change only after the awaited command
        /// completes without an exception.
        /// </summary>
        public async Task UpdateStateAsync(int idPrintQueueState, string stateNote)
        {
            await ObjectPrintQueueStateUpdate.ExecuteAsync(IDObjectPrintQueue, idPrintQueueState, stateNote);
            SetState(idPrintQueueState, stateNote);
        }

        /// <summary>
        /// Child factory with the Func&lt;DataMap, ObjectPrintQueue&gt; shape that
        /// ObjectPrintQueueCollection passes to its base Fetch.
        /// </summary>
        internal static ObjectPrintQueue Get(DataMap map)
        {
            return new ObjectPrintQueue(map);
        }

        /// <summary>
        /// FetchValues fills the properties from the map. MarkOld follows so the loaded entry is
        /// flagged as existing rather than new.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
    }
}
