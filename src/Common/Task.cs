/*
 * Represents a task record keyed by IDTask and linked to a ticket and an object. It holds state,
 * assignment and delay fields, lazily loads its task values and operations, and saves itself and
 * those children together. Factory methods run Create or Fetch in-process on the server and
 * otherwise go through DataPortal, whose hooks lead back to the same Create, Fetch and Update
 * methods. State is a plain integer moved by AssignTask, DelayTask, UnassignTask and CloseTask.
 * The Can... methods read that state, validity, read-only mode and pending operations to gate
 * actions, and Get can reach a concrete task class through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using Components = AvalancheX.Components;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// The constructors are protected or private, so instances come only from the static factories,
    /// the DataPortal hooks or derived types; a new instance carries a negative temporary IDTask
    /// until saved.
    /// </summary>
    [Serializable]
    [RunLocal]
    public class Task : BusinessBase<Task>
    {
        #region Framework region
        #region Business Methods

        /// <summary>
        /// EndTask maps DelayTask, EndTask and ReturnTaskToQueue onto DelayTask(), CloseTask() and
        /// UnassignTask(); ContinueTask falls into the default branch and leaves the task
        /// unchanged.
        /// </summary>
        [Serializable]
        public enum TaskBehaviour
        {
            ContinueTask, DelayTask, ReturnTaskToQueue, EndTask
        }
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Property definition for IDTask
        /// </summary>
        protected static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask, new PropertyMetadata.Key());
        /// <summary>
        /// Public read-only; the value comes either from Create as a negative temporary number or
        /// from the fetch mapping.
        /// </summary>
        public int IDTask { get { return ReadProperty(IDTaskProperty); } }

        /// <summary>
        /// Property definition for IDTaskType
        /// </summary>
        protected static IPropertyInfo<int> IDTaskTypeProperty = RegisterProperty<int>(p => p.IDTaskType, BRATEREX.Library.Properties.Resources.Task_IDTaskType);
        public int IDTaskType
        {
            get { return ReadProperty(IDTaskTypeProperty); }
            // The setter is internal, so only code in this assembly can change a task's type.
            internal set { SetProperty(IDTaskTypeProperty, value); }
        }

        /// <summary>
        /// Property definition for IDTicket
        /// </summary>
        protected static IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
        public int IDTicket
        {
            get { return ReadProperty(IDTicketProperty); }
            // The internal setter uses LoadProperty rather than SetProperty, unlike most setters
            // in this class.
            internal set { LoadProperty(IDTicketProperty, value); }
        }

        /// <summary>
        /// Property definition for IDTaskState
        /// </summary>
        protected static IPropertyInfo<int> IDTaskStateProperty = RegisterProperty<int>(p => p.IDTaskState, BRATEREX.Library.Properties.Resources.Task_IDTaskState);
        public int IDTaskState
        {
            get { return ReadProperty(IDTaskStateProperty); }
            set { SetProperty(IDTaskStateProperty, value); }
        }

        /// <summary>
        /// Property definition for IDObject
        /// </summary>
        protected static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject, BRATEREX.Library.Properties.Resources.Ticket_IDObject);
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
            set { SetProperty(IDObjectProperty, value); }
        }

        /// <summary>
        /// Property definition for CreateTime
        /// </summary>
        protected static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, BRATEREX.Library.Properties.Resources.Object_CreateTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Filled once in Create from DateTimeSupport.CESTNow; registered with Insert(false) and
        /// Update(false) metadata, as TaskDelay and Version are.
        /// </summary>
        public DateTime CreateTime { get { return ReadProperty(CreateTimeProperty); } }

        /// <summary>
        /// Property definition for DelayTime
        /// </summary>
        protected static IPropertyInfo<DateTime> DelayTimeProperty = RegisterProperty<DateTime>(p => p.DelayTime, BRATEREX.Library.Properties.Resources.Task_DelayTime);
        public DateTime DelayTime
        {
            get { return ReadProperty(DelayTimeProperty); }
            // DelayTask writes only this field, while Init writes it together with NormDelayTime.
            set { SetProperty(DelayTimeProperty, value); }
        }

        /// <summary>
        /// Property definition for IDDelayType
        /// </summary>
        protected static IPropertyInfo<int> IDDelayTypeProperty = RegisterProperty<int>(p => p.IDDelayType, BRATEREX.Library.Properties.Resources.Task_IDDelayType);
        public int IDDelayType
        {
            get { return ReadProperty(IDDelayTypeProperty); }
            set { SetProperty(IDDelayTypeProperty, value); }
        }

        /// <summary>
        /// Property definition for IDDelayReturnType
        /// </summary>
        protected static IPropertyInfo<int> IDDelayReturnTypeProperty = RegisterProperty<int>(p => p.IDDelayReturnType, BRATEREX.Library.Properties.Resources.Task_IDDelayReturnType);
        public int IDDelayReturnType
        {
            get { return ReadProperty(IDDelayReturnTypeProperty); }
            set { SetProperty(IDDelayReturnTypeProperty, value); }
        }

        /// <summary>
        /// Property definition for IDUserAssigned
        /// </summary>
        protected static IPropertyInfo<int> IDUserAssignedProperty = RegisterProperty<int>(p => p.IDUserAssigned, BRATEREX.Library.Properties.Resources.Task_IDUserAssigned);
        public int IDUserAssigned
        {
            get { return ReadProperty(IDUserAssignedProperty); }
            set { SetProperty(IDUserAssignedProperty, value); }
        }

        /// <summary>
        /// Property definition for AssignTime
        /// </summary>
        protected static IPropertyInfo<DateTime> AssignTimeProperty = RegisterProperty<DateTime>(p => p.AssignTime, BRATEREX.Library.Properties.Resources.Task_AssignTime);
        public DateTime AssignTime
        {
            get { return ReadProperty(AssignTimeProperty); }
            set { SetProperty(AssignTimeProperty, value); }
        }

        /// <summary>
        /// Property definition for Description
        /// </summary>
        protected static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, BRATEREX.Library.Properties.Resources.Task_Description);
        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// Property definition for TaskDelay
        /// </summary>
        protected static IPropertyInfo<int> TaskDelayProperty = RegisterProperty<int>(p => p.TaskDelay, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int TaskDelay
        {
            get { return ReadProperty(TaskDelayProperty); }
            set { LoadProperty(TaskDelayProperty, value); }
        }

        /// <summary>
        /// Property definition for SuppressProcessTask
        /// </summary>
        protected static IPropertyInfo<bool> SuppressProcessTaskProperty = RegisterProperty<bool>(p => p.SuppressProcessTask, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.Fetch(false), new PropertyMetadata.TrackStatus(false, false, false));
        public bool SuppressProcessTask
        {
            get { return ReadProperty(SuppressProcessTaskProperty); }
            set { LoadProperty(SuppressProcessTaskProperty, value); }
        }

        /// <summary>
        /// Property definition for IDContactScope
        /// </summary>
        protected static IPropertyInfo<int> IDContactScopeProperty = RegisterProperty<int>(p => p.IDContactScope, BRATEREX.Library.Properties.Resources.Task_IDContactScope);
        public int IDContactScope
        {
            get { return ReadProperty(IDContactScopeProperty); }
            set { SetProperty(IDContactScopeProperty, value); }
        }

        /// <summary>
        /// Property definition for Version
        /// </summary>
        protected static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, BRATEREX.Library.Properties.Resources.Doc_Version, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Read-only here; Update sends it to pTask_IU and reloads it from the map afterwards.
        /// </summary>
        public int Version { get { return ReadProperty(VersionProperty); } }

        /// <summary>
        /// Property definition for NormDelayTime
        /// </summary>
        protected static IPropertyInfo<DateTime> NormDelayTimeProperty = RegisterProperty<DateTime>(p => p.NormDelayTime, BRATEREX.Library.Properties.Resources.Task_NormDelayTime);
        public DateTime NormDelayTime
        {
            get { return ReadProperty(NormDelayTimeProperty); }
            set { SetProperty(NormDelayTimeProperty, value); }
        }

        /// <summary>
        /// Property definition for TaskValueCollection child
        /// </summary>
        protected static IPropertyInfo<TaskValueCollection> TaskValueCollectionProperty = RegisterProperty<TaskValueCollection>(p => p.TaskValueCollection);
        /// <summary>
        /// Reads the field without loading it; EnsureTaskValueCollection is the loading path, which
        /// matters for tasks built from a DataMap because that path does not fill this child.
        /// </summary>
        public TaskValueCollection TaskValueCollection
        {
            get { return ReadProperty(TaskValueCollectionProperty); }
        }

        /// <summary>
        /// Property definition for OperationCollection child
        /// </summary>
        protected static IPropertyInfo<OperationCollection> OperationCollectionProperty = RegisterProperty<OperationCollection>(p => p.OperationCollection);
        public OperationCollection OperationCollection
        {
            get
            {
                // Lazy load: the first read on a task whose operations were never loaded, such as
                // one built by Get(DataMap), fetches them by IDTask, and later reads return the
                // cached collection.
                if (!FieldManager.FieldHasValue(OperationCollectionProperty))
                {
                    LoadProperty(OperationCollectionProperty, OperationCollection.Get(IDTask));
                }
                return ReadProperty(OperationCollectionProperty);
            }
        }
        #endregion
        #region Custom Properties

        /// <summary>
        /// Because of the as cast, this is null when the task has no parent or its parent is not a
        /// TaskCollection.
        /// </summary>
        internal TaskCollection TaskCollection { get { return this.Parent as TaskCollection; } }

        /// <summary>
        /// One counter is shared by every Task in the process; Create pre-decrements it, so the
        /// first new task gets -1 and the next -2, keeping unsaved keys negative and distinct from
        /// one another.
        /// </summary>
        private static int _lastNewIDTask = 0;

        public TaskValueCollection EnsureTaskValueCollection()
        {
            // Keyed on both IDTask and IDTaskType, the same lookup that Create and FetchBase
            // perform.
            if (!FieldManager.FieldHasValue(TaskValueCollectionProperty))
            {
                LoadProperty(TaskValueCollectionProperty, TaskValueCollection.Get(IDTask, IDTaskType));
            }
            return ReadProperty(TaskValueCollectionProperty);
        }

        public override bool IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;
                // Passes the flag on to the operations; reading OperationCollection here triggers
                // its lazy load if it was not loaded yet.
                OperationCollection.IsReadOnly = value;
            }
        }

        #endregion

        #region Public methods

        public void EndTask(TaskBehaviour taskBehaviour)
        {
            // No Can... guard runs here, so the chosen transition happens whatever the current
            // state is.
            switch (taskBehaviour)
            {
                case TaskBehaviour.DelayTask:
                    DelayTask();
                    break;
                case TaskBehaviour.EndTask:
                    CloseTask();
                    break;
                case TaskBehaviour.ReturnTaskToQueue:
                    UnassignTask();
                    break;
                default:
                    break;
            }
        }

        public virtual void Init(Dictionary<string, object> parameters)
        {
            // Both keys are optional and a missing key leaves its property unchanged; a null
            // dictionary throws at ContainsKey, and a value of the wrong type throws
            // InvalidCastException at the cast.
            if (parameters.ContainsKey("TaskDescription"))
            {
                Description = (string)parameters["TaskDescription"];
            }
            if (parameters.ContainsKey("TaskDelayTime"))
            {
                DelayTime = (DateTime)parameters["TaskDelayTime"];
                // The same value seeds both DelayTime and NormDelayTime; later DelayTask calls
                // change only DelayTime.
                NormDelayTime = (DateTime)parameters["TaskDelayTime"];
            }
        }

        /// <summary>
        /// Does nothing in this class; being virtual with optional parameters, it is a hook that
        /// derived task types can override.
        /// </summary>
        public virtual void ProcessTask(Dictionary<string, object> parameters = null)
        {
        }

        public void AssignTask()
        {
            // Uses the current user's IDUser from ApplicationContext as the assignee.
            AssignTask(ApplicationContext.User.Identity.IDUser);
        }

        public virtual void AssignTask(int idUserAssigned)
        {
            // Moves the task to state 1, records the user and stamps AssignTime with
            // DateTimeSupport.CESTNow; CanAssignTask is not consulted.
            IDTaskState = 1;
            IDUserAssigned = idUserAssigned;
            AssignTime = AvalancheX.Components.DateTimeSupport.CESTNow;
        }

        public virtual void UnassignTask()
        {
            // Returning to state 0, the value Create starts with, lets CanAssignTask pass again;
            // the assignee and time are reset to int.MinValue and DateTime.MinValue.
            IDTaskState = 0;
            IDUserAssigned = int.MinValue;
            AssignTime = DateTime.MinValue;
        }

        public void DelayTask()
        {
            // Delay is counted in minutes from now: with TaskDelay 45 at 14:10, DelayTime becomes
            // 14:55, and a TaskDelay of 0 sets it to the current time.
            DelayTask(AvalancheX.Components.DateTimeSupport.CESTNow.Add(TimeSpan.FromMinutes(TaskDelay)));
        }

        public virtual void DelayTask(DateTime delayTime)
        {
            // Sets state 1 but leaves IDUserAssigned, AssignTime and NormDelayTime as they were.
            IDTaskState = 1;
            DelayTime = delayTime;
        }

        public virtual void CloseTask()
        {
            // State 3 is what CanEndOperation, CanChangeType and CanCloseTask refuse, so a closed
            // task rejects those actions.
            IDTaskState = 3;
        }

        public virtual bool CanNewOperation(int idOperationType)
        {
            // The checks run in order: read-only mode, a type known to the OperationTypeX dial, no
            // unsaved new operation, any required predecessor type, then a fixed allow-list.
            if (IsReadOnly)
            {
                return false;
            }
            OperationTypeEntry operationType = (OperationTypeEntry)AvalancheX.Components.ToolSupport.GetDial("OperationTypeX").GetEntry("ID", idOperationType);
            if (operationType == null)
            {
                return false;
            }
            if (OperationCollection.Any(o => o.IsNew))
            {
                return false;
            }
            if (operationType.IDOperationTypePrev.Length != 0)
            {
                // Predecessors are searched among the operations nested in each top-level
                // operation, not at the top level itself, and one match from the list is enough.
                if (!OperationCollection.SelectMany(s => s.OperationCollection).Any(o => operationType.IDOperationTypePrev.Contains(o.IDOperationType)))
                {
                    return false;
                }
            }
            // Example: type 100 with no predecessors, on a writable task with no new operations,
            // returns true; a type missing from this list returns false even after passing every
            // earlier check.
            return new[] { 10, 100, 110, 120, 130, 3000, 5000 }.Contains(idOperationType);
        }

        public bool CanEditOperation(int idOperationType)
        {
            // Returns false for every operation type.
            return false;
        }

        public bool CanEndOperation(TaskBehaviour taskBehaviour)
        {
            // Requires a valid, writable task that is not in state 3 and has no new or dirty
            // top-level operation; reading OperationCollection may trigger its lazy load.
            if (!IsValid)
            {
                return false;
            }
            if (IsReadOnly)
            {
                return false;
            }
            if (IDTaskState == 3)
            {
                return false;
            }
            if (OperationCollection.Any(o => o.IsNew || o.IsDirty))
            {
                return false;
            }
            return true;
        }

        public virtual bool CanAssignTask()
        {
            // Only state 0 can be assigned.
            if (IDTaskState != 0)
            {
                return false;
            }
            return true;
        }

        public virtual bool CanUnassignTask()
        {
            // States 1 and 2 can be unassigned, while 0 and 3 cannot; CanDelayTask applies the
            // same test.
            if (IDTaskState != 1 && IDTaskState != 2)
            {
                return false;
            }
            return true;
        }

        public virtual bool CanDelayTask()
        {
            if (IDTaskState != 1 && IDTaskState != 2)
            {
                return false;
            }
            return true;
        }

        public bool CanChangeType(int idTaskType, TaskBehaviour taskBehaviour)
        {
            if (!IsValid)
            {
                return false;
            }
            if (IDTaskState == 3)
            {
                return false;
            }
            // Unlike CanEndOperation, this looks one level down at the operations nested in each
            // top-level operation, and it does not test read-only mode.
            if (OperationCollection.Any(s => s.OperationCollection.Any(o => o.IsNew || o.IsDirty)))
            {
                return false;
            }
            return true;
        }

        public bool CanSolveTask()
        {
            if (IsNew)
            {
                return false;
            }
            // Only a saved task in state 1 or 2 can be solved, and only by the user already recorded as
            // assigned.
            if (IDTaskState != 1 && IDTaskState != 2)
            {
                return false;
            }
            // Compared with the current user's IDUser, so a task cleared by UnassignTask, which
            // holds int.MinValue, never matches.
            if (IDUserAssigned != ApplicationContext.User.Identity.IDUser)
            {
                return false;
            }
            return true;
        }

        public bool CanCloseTask()
        {
            // Validity and a state other than 3 are the only tests; assignment and pending
            // operations are not checked here.
            if (!IsValid)
            {
                return false;
            }
            if (IDTaskState == 3)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Validation Rules

        protected override void AddBusinessRules()
        {
            // Marks the type, ticket and state as required; Create runs these rules once through
            // CheckRules after loading its defaults.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDTaskTypeProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDTicketProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDTaskStateProperty));
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="Task"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="Task"/> object.</returns>
        public static Task New(int idTaskType, int idTicket, int idObject, string description, int idContactScope)
        {
            // On the server the object is built and filled in place; elsewhere DataPortal.Create
            // carries the same Criteria and reaches Create through DataPortalCreate.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var instance = new Task();
                instance.Create(new Criteria(idTaskType, idTicket, idObject, description, idContactScope));
                return instance;
            }
            else
            {
                return DataPortal.Create<Task>(new Criteria(idTaskType, idTicket, idObject, description, idContactScope));
            }
        }

        /// <summary>
        /// Factory method. Asynchronously retrieves a <see cref="Task"/> object.
        /// </summary>
        /// <param name="callback">A callback method to be invoked when the retrieval completes.</param>
        public static void Get(EventHandler<DataPortalResult<Task>> callback, int idTask, bool isReadOnly)
        {
            // Returns without waiting; the fetched task or the error arrives in callback.
            DataPortal.BeginFetch<Task>(new FetchCriteria(idTask, isReadOnly), callback);
        }

        public static Task Get(int idTask)
        {
            // Defaults to an editable task.
            return Get(idTask, false);
        }

        public static Task Get(int idTask, bool isReadOnly)
        {
            return Get(new FetchCriteria(idTask, isReadOnly));
        }

        public static Task Get(int idTask, int idTaskType, bool isReadOnly = false)
        {
            // The concrete class is resolved through the TaskTypeX dial: an unknown ID throws
            // ArgumentException, and an empty BOType or a name that TypeFactory cannot resolve
            // throws Exception.
            TaskTypeEntry taskType = (TaskTypeEntry)AvalancheX.Components.ToolSupport.GetDial("TaskTypeX").GetEntry("ID", idTaskType);
            if (taskType == null)
            {
                throw new ArgumentException(string.Format("Unknown task type (ID: {0})", idTaskType), "idTaskType");
            }
            if (string.IsNullOrEmpty(taskType.BOType))
            {
                throw new Exception(string.Format("Task type ID: {0}, Name: {1}, does not have specified valid business object type", taskType.ID, taskType.Name));
            }
            Type boType = TypeFactory.GetType(taskType.BOType);
            if (boType == null)
            {
                throw new Exception(string.Format("Type {0} specified as business object of task ID: {1}, Name {2} has not been found", taskType.BOType, taskType.ID, taskType.Name));
            }
            // Reflection looks for a public static Get(int, bool) on the resolved type and calls
            // it; if none exists, GetMethod returns null and the Invoke call throws
            // NullReferenceException, and a result that is not a Task becomes null through the as
            // cast.
            return boType.GetMethod("Get", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(int), typeof(bool) }, null).Invoke(null, new object[] { idTask, isReadOnly }) as Task;
        }

        /// <summary>
        /// Factory method. Synchronously retrieves a <see cref="Task"/> object.
        /// </summary>
        /// <param name="criteria">A criteria object describing the business object to retrieve.</param>
        /// <returns>A reference to the requested <see cref="Task"/> object.</returns>
        private static Task Get(FetchCriteria criteria)
        {
            // Same server shortcut as New, here calling Fetch directly; DataPortal.Fetch reaches
            // the same method through DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var instance = new Task();
                instance.Fetch(criteria);
                return instance;
            }
            else
            {
                return DataPortal.Fetch<Task>(criteria);
            }
        }

        internal static Task Get(DataMap map)
        {
            // Builds the task from values already in the map with no stored-procedure call; the
            // child collections are left to their lazy loaders.
            return new Task(map);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Task"/> class.
        /// </summary>
        protected Task() { /* Prevent direct creation */ }

        private Task(DataMap map)
            : this()
        {
            // Fetch(map) copies the values through FetchValues and then calls MarkOld, as the
            // other load paths do.
            Fetch(map);
        }

        protected Task(SerializationInfo info, StreamingContext context)
            : base(info, context) { /* Prevent direct creation */ }
        #endregion
        #region Data Access

        /// <summary>
        /// Loads default values for the <see cref="Task"/> object properties.
        /// </summary>
        protected virtual void Create(Criteria criteria)
        {
            // The pre-decrement gives a fresh negative temporary key before the children load,
            // since both child collections are keyed on IDTask.
            LoadProperty(IDTaskProperty, --_lastNewIDTask);
            LoadProperty(IDTaskTypeProperty, criteria.IDTaskType);
            LoadProperty(IDTicketProperty, criteria.IDTicket);
            LoadProperty(IDObjectProperty, criteria.IDObject);
            LoadProperty(DescriptionProperty, criteria.Description);
            LoadProperty(IDTaskStateProperty, 0);
            LoadProperty(CreateTimeProperty, AvalancheX.Components.DateTimeSupport.CESTNow);
            LoadProperty(IDContactScopeProperty, criteria.IDContactScope);
            // The children load only after IDTask and IDTaskType are set, because both calls read
            // those properties.
            LoadProperty(TaskValueCollectionProperty, TaskValueCollection.Get(IDTask, IDTaskType));
            LoadProperty(OperationCollectionProperty, OperationCollection.New(IDTask));

            // Rules run once against the loaded defaults, so the new object's validity reflects
            // them immediately.
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Loads a <see cref="Task"/> object from the database, based on given criteria.
        /// </summary>
        /// <param name="criteria">The Criteria.</param>
        protected virtual void Fetch(FetchCriteria criteria)
        {
            // IDTicket is filled only by the three-argument FetchCriteria constructor; the
            // factories in this class use the two-argument one.
            DataMap map = new DataMap
            {
                { "IDTask", criteria.IDTask },
                { "IDTicket", criteria.IDTicket }
            };
            // FetchBase must follow base.Fetch because it reads IDTask and IDTaskType, which the
            // row load fills; being virtual, it is the step a derived type can extend.
            base.Fetch("pTask_S", map, -1); FetchBase(criteria);
            this.MarkOld();
        }

        protected virtual void FetchBase(FetchCriteria criteria)
        {
            LoadProperty(TaskValueCollectionProperty, TaskValueCollection.Get(IDTask, IDTaskType));
            LoadProperty(OperationCollectionProperty, OperationCollection.Get(IDTask));
            // Set last, through the override that also flags OperationCollection, which was loaded
            // just above, so no second fetch happens.
            IsReadOnly = criteria.IsReadOnly;
        }

        protected virtual void Fetch(DataMap map)
        {
            FetchValues(map);
            this.MarkOld();
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="Task"/> object.
        /// </summary>
        public virtual void Update()
        {
            // When IsDirty is false this returns before saving anything, children included.
            if (!this.IsDirty)
            {
                return;
            }
            DataMap map = new DataMap
            {
                { "IDUser", ApplicationContext.User.Identity.IDUser },
                { new DataMapping("Version", typeof(int)), (FieldManager.FieldHasValue(VersionProperty)) ? this.Version : (int?)null }
            };
            base.Update("pTask_IU", map, -1, true);
            // The stored procedure may write back a new Version, and only an int result replaces
            // the loaded value.
            if (map["Version"] is int)
            {
                LoadProperty(VersionProperty, (int)map["Version"]);
            }
            // UpdateBase must run before MarkOld because it tests IsNew to decide whether to push
            // IDTask onto the operations; marking the task old first would skip that step.
            UpdateBase();
            this.MarkOld();
        }

        protected virtual void UpdateBase()
        {
            if (FieldManager.FieldHasValue(TaskValueCollectionProperty))
            {
                // The task values receive the current IDTask before saving, but only when they
                // were loaded; an unloaded child is not fetched just to save it.
                this.TaskValueCollection.IDTask = this.IDTask;
                this.TaskValueCollection.Update();
            }
            if (this.IsNew)
            {
                // On a new task the operations receive IDTask as it stands after base.Update.
                this.OperationCollection.IDTask = this.IDTask;
            }
            // Unlike the task values, this goes through the lazy getter, so an operation
            // collection that was never loaded is fetched before its Update runs.
            this.OperationCollection.Update();
        }

        #endregion
        #region DataPortal hooks

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // The task and its children save inside one transaction scope, and Complete is reached
            // only if Update returns without throwing.
            using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }

        #endregion
        #region Criteria Class

        /// <summary>
        /// Carries the New arguments to Create, across DataPortal when not on the server; the
        /// setters are private, so the values are fixed at construction.
        /// </summary>
        [Serializable]
        protected class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Property definition for IDTaskType
            /// </summary>
            protected static IPropertyInfo<int> IDTaskTypeProperty = RegisterProperty<int>(p => p.IDTaskType);
            public int IDTaskType
            {
                get { return ReadProperty(IDTaskTypeProperty); }
                private set { LoadProperty(IDTaskTypeProperty, value); }
            }

            /// <summary>
            /// Property definition for IDTicket
            /// </summary>
            protected static IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
            public int IDTicket
            {
                get { return ReadProperty(IDTicketProperty); }
                private set { LoadProperty(IDTicketProperty, value); }
            }

            /// <summary>
            /// Property definition for IDObject
            /// </summary>
            protected static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            public int IDObject
            {
                get { return ReadProperty(IDObjectProperty); }
                private set { LoadProperty(IDObjectProperty, value); }
            }

            /// <summary>
            /// Property definition for Description
            /// </summary>
            protected static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description);
            public string Description
            {
                get { return ReadProperty(DescriptionProperty); }
                private set { LoadProperty(DescriptionProperty, value); }
            }

            /// <summary>
            /// Property definition for IDContactScope
            /// </summary>
            protected static IPropertyInfo<int> IDContactScopeProperty = RegisterProperty<int>(p => p.IDContactScope);
            public int IDContactScope
            {
                get { return ReadProperty(IDContactScopeProperty); }
                private set { LoadProperty(IDContactScopeProperty, value); }
            }

            public Criteria(int idTaskType, int idTicket, int idObject, string description, int idContactScope)
            {
                IDTaskType = idTaskType;
                IDTicket = idTicket;
                IDObject = idObject;
                Description = description;
                IDContactScope = idContactScope;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// Carries the task ID, an optional ticket ID and the read-only flag to Fetch, which passes
        /// both IDs to pTask_S and applies the flag in FetchBase.
        /// </summary>
        [Serializable]
        protected class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            /// <summary>
            /// Property definition for IDTask
            /// </summary>
            protected static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
            public int IDTask
            {
                get { return ReadProperty(IDTaskProperty); }
                private set { LoadProperty(IDTaskProperty, value); }
            }

            /// <summary>
            /// Property definition for IDTicket
            /// </summary>
            protected static IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
            public int IDTicket
            {
                get { return ReadProperty(IDTicketProperty); }
                private set { LoadProperty(IDTicketProperty, value); }
            }

            /// <summary>
            /// Property definition for IsReadOnly
            /// </summary>
            protected static IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            public bool IsReadOnly
            {
                get { return ReadProperty(IsReadOnlyProperty); }
                private set { LoadProperty(IsReadOnlyProperty, value); }
            }

            public FetchCriteria(int idTask, bool isReadOnly)
            {
                IDTask = idTask;
                IsReadOnly = isReadOnly;
            }
            /// <summary>
            /// Chains to the two-argument constructor and adds IDTicket, which Fetch sends to
            /// pTask_S.
            /// </summary>
            public FetchCriteria(int idTask, int idTicket, bool isReadOnly)
                : this(idTask, isReadOnly)
            {
                IDTicket = idTicket;
            }
            protected FetchCriteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }
        #endregion
    }
}
