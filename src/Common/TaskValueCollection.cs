/*
 * Holds the TaskValue items of one task and task type, with lookup and upsert by value type. Get
 * either fetches in place on the server or goes through the client data portal. The fetch runs
 * only when the TaskType2TaskValueType list obtained from GetDial has an entry for the requested
 * task type; otherwise the collection stays empty. _idTask survives serialization through
 * OnGetState/OnSetState and is pushed into every child when it changes. Saving processes deleted
 * items first and then the rest, inside one transaction scope.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport;
using System.Runtime.Serialization;
using System.Linq;
using AvalancheX.Components;

namespace VELVITO.Library.Common
{
    [AvalancheX.Transport.RunLocal]
    [Serializable]
    public sealed class TaskValueCollection : BusinessListBase<TaskValueCollection, TaskValue>
    {
        #region Properties

        /// <summary>
        /// int.MinValue marks a collection with no task ID yet; Fetch filters by task only when the
        /// ID is positive.
        /// </summary>
        private int _idTask = int.MinValue;
        public int IDTask { get { return _idTask; }
            internal set
            {
                // Children are rewritten only when the ID actually changes, so assigning the same
                // ID does nothing.
                if (!_idTask.Equals(value))
                {
                    _idTask = value;
                    foreach (TaskValue p in this)
                    {
                        p.IDTask = _idTask;
                    }
                }
            }
        }

        #endregion

        #region To Other Methods

        public string GetValue(int idTaskValueType)
        {
            // Returns the first match's Value, or null when no item has that value type or the
            // match holds null.
            return this.FirstOrDefault(p => p.IDTaskValueType == idTaskValueType)?.Value;
        }

        public TaskValue SetValue(int idTaskValueType, string value)
        {
            // Only the first match is used, so duplicate value types beyond the first are never
            // updated. For example, SetValue(7, "x") on a collection without type 7 appends a new
            // TaskValue with IsSet true, and a second call only changes that item's Value.
            var tv = this.FirstOrDefault(p => p.IDTaskValueType == idTaskValueType);
            if (tv == null)
            {
                tv = TaskValue.New(this.IDTask, idTaskValueType, value);
                this.Add(tv);
            }
            else
                tv.Value = value;

            return tv;
        }

        #endregion

        #region Factory Methods

        public static TaskValueCollection Get(int idTask, int idTaskType)
        {
            return TaskValueCollection.Get(new Criteria(idTask, idTaskType));
        }

        private static TaskValueCollection Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                TaskValueCollection obj = new TaskValueCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
                return AvalancheX.Transport.Client.DataPortal.Fetch<TaskValueCollection>(criteria);
        }

        private TaskValueCollection() : base() { }

        private TaskValueCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idTask", _idTask);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            // The name check lets state saved without _idTask load, leaving the int.MinValue
            // default.
            if (info.GetNameSet().Contains("_idTask"))
                _idTask = info.GetValue<int>("_idTask");
        }


        #endregion

        #region Server-Side Methods

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            static Criteria()
            {
                // declare references to the properties for lambda methods
                IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
                IDTaskTypeProperty = RegisterProperty<int>(p => p.IDTaskType);
            }

            #region Properties

            #region IDTask

            private static IPropertyInfo<int> IDTaskProperty;

            public int IDTask
            {
                get { return ReadProperty(IDTaskProperty); }
                private set { LoadProperty(IDTaskProperty, value); }
            }
            #endregion
            #region IDTaskType

            private static IPropertyInfo<int> IDTaskTypeProperty;

            public int IDTaskType
            {
                get { return ReadProperty(IDTaskTypeProperty); }
                private set { LoadProperty(IDTaskTypeProperty, value); }
            }

            #endregion

            #endregion

            #region ConstructorsX
            public Criteria(int idTask, int idTaskType)
            {
                this.IDTask = idTask;
                this.IDTaskType = idTaskType;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
            #endregion

        }
        #endregion
        #region Factory Methods

        /// <summary>
        /// Records only the task ID and loads no items.
        /// </summary>
        private void Create(Criteria criteria)
        {
            this._idTask = criteria.IDTask;
        }

        private void Fetch(Criteria criteria)
        {
            this._idTask = criteria.IDTask;
            // Items are loaded only if some entry maps the requested task type; for an unmapped
            // type the collection stays empty.
            if ((ToolSupport.GetDial("TaskType2TaskValueTypeX") as TaskType2TaskValueType).Any(t => (t.IDTaskType == criteria.IDTaskType)))
            {
                var map = new DataMap() {
                        { "IDTaskType", criteria.IDTaskType }
                    };
                // Without a positive task ID only IDTaskType is sent, for example for ID 0 or the
                // int.MinValue default.
                if (_idTask > 0)
                    map.Add("IDTask", _idTask);

                // TaskValue.Get turns each returned row into a child, and empty-valued rows become
                // new placeholders.
                this.Fetch("pTaskValue_S", map, TaskValue.Get);
            }
        }

        #endregion

        #region Save Methods

        internal void Update()
        {
            using (this.CollectionChangedBatch()) { 
                // update self deleted list if it has deleted items
                foreach (var item in this.DeletedList)
                    item.DeleteSelf();

                this.DeletedList.Clear();

                // update each non-deleted item
                foreach (var item in this)
                    item.Update();
            }
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria) criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria) criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Deletes and updates share one scope; if Update throws, Complete is never reached.
            using (var scope = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();
                
                // commit database transaction
                scope.Complete();
            }
        }
        #endregion
    }

}
