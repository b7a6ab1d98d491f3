/*
 * Loads a list of TaskLink rows through the "pTaskLink_S" procedure and then fills each row's
 * display fields (icons, names, colors, sound) from lookup lists. The rows are filtered either by
 * one object ID or by a set of task-table IDs. Every public factory wraps its arguments in the
 * private Criteria and ends in the private Fetch. On the client that Fetch runs directly
 * in-process; elsewhere the call goes through the DataPortal, whose DataPortalFetch override calls
 * the same Fetch. The callback, blocking and Task-returning factories share this path and differ
 * only in how the caller receives the result.
 */
using System;
using System.Linq;
using VELVITO.Library.Core;
using AvalancheX;
using AvalancheX.Tools;
using AvalancheX.Components;
using AvalancheX.Business;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class TaskLinkCollection : BusinessListBase<TaskLinkCollection, TaskLink>
    {
        /// <summary>
        /// Returns a list with no rows, built without calling Fetch.
        /// </summary>
        public static TaskLinkCollection GetEmpty()
        {
            return new TaskLinkCollection();
        }
        /// <summary>
        /// Always goes through DataPortal.BeginFetch, whatever the execution location, and the
        /// result or error arrives in callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<TaskLinkCollection>> callback, int idObject)
        {
            DataPortal.BeginFetch(new Criteria(idObject),callback);
        }
        public static void Get(EventHandler<DataPortalResult<TaskLinkCollection>> callback, int[] idTaskTable)
        {
            // int.MinValue marks the object ID as unset, so Fetch sends only the task-table
            // filter.
            DataPortal.BeginFetch(new Criteria(int.MinValue, idTaskTable), callback);
        }
        public static TaskLinkCollection Get(int idObject)
        {
            return Get(new Criteria(idObject));
        }
        public static TaskLinkCollection Get(int[] idTaskTable)
        {
            return Get(new Criteria(int.MinValue, idTaskTable));
        }
        /// <summary>
        /// Shared by both blocking factories. On the client the collection is built and filled in
        /// this process; elsewhere DataPortal.Fetch is used, which reaches Fetch through
        /// DataPortalFetch.
        /// </summary>
        static TaskLinkCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                TaskLinkCollection c = new TaskLinkCollection();
                c.Fetch(criteria);
                return c;
            }
            else
                return DataPortal.Fetch<TaskLinkCollection>(criteria);
        }
        public static Task<TaskLinkCollection> GetAsync(int idObject)
        {
            return GetAsync(new Criteria(idObject));
        }
        public static Task<TaskLinkCollection> GetAsync(int[] idTaskTable)
        {
            return GetAsync(new Criteria(int.MinValue, idTaskTable));
        }
        static Task<TaskLinkCollection> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                // Task.Run moves the in-process fetch onto a thread-pool thread, so the caller
                // gets a Task on either path.
                return System.Threading.Tasks.Task.Run<TaskLinkCollection>(() =>
                {
                    TaskLinkCollection c = new TaskLinkCollection();
                    c.Fetch(criteria);
                    return c;
                });
            }
            else
                return DataPortal.FetchAsync<TaskLinkCollection>(criteria);
        }
        #region Constructors

            /// <summary>
            /// Private so that instances come only from the factories above or from
            /// deserialization.
            /// </summary>
            private TaskLinkCollection()
            { /* require use of factory methods */ }
        #endregion

        #region Serialization Constructor

        private TaskLinkCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
        #region DataAccess

        private void Fetch(Criteria criteria)
        {
            // Each filter goes into the map only when it is set. Example: Get(new[] { 5, 7 })
            // builds Criteria(int.MinValue, [5, 7]), so only IDTaskTable is added, while Get(12)
            // adds only IDObject. A null or empty array is left out rather than sent as an empty
            // table.
            DataMap map = new DataMap(1);
            if (criteria.IDObject != int.MinValue)
                map.Add("IDObject", criteria.IDObject);
            if (criteria.IDTaskTable != null && criteria.IDTaskTable.Length > 0)
                map.Add("IDTaskTable", criteria.IDTaskTable);

            // Passes the procedure name, the parameter map and TaskLink.Get as the factory that
            // turns each returned row into a child item.
            Fetch("pTaskLink_S", map, TaskLink.Get);

            // The lookup lists are loaded only when at least one row came back.
            if (base.Count > 0)
            {
                // Each lookup list is turned into a dictionary keyed by ID, so each row costs one
                // hash lookup per field. ToDictionary throws if a list holds the same ID twice.
                var lObjectType = ToolSupport.GetDial("ObjectTypeX") as ObjectType;
                var dObjectType = lObjectType.ToDictionary(p => p.ID, l => l);
                var lTaskType = ToolSupport.GetDial("TaskTypeX") as TaskType;
                var dTaskType = lTaskType.ToDictionary(p => p.ID, l => l);
                var lDelayReturnType = ToolSupport.GetDial("DelayReturnTypeX") as Dial;
                var dDelayReturnType = lDelayReturnType.ToDictionary(p => p.ID, l => l);
                var lTaskState = ToolSupport.GetDial("TaskStateX") as Dial;
                var dTaskState = lTaskState.ToDictionary(p => p.ID, l => l);
                var lObjectState = ToolSupport.GetDial("StateX") as Dial;
                var dObjectState = lObjectState.ToDictionary(p => p.ID, l => l);
                var lOperationType = ToolSupport.GetDial("OperationTypeX") as OperationType;
                var dOperationType = lOperationType.ToDictionary(p => p.ID, l => l);
                var lDelayType = ToolSupport.GetDial("DelayTypeX") as Dial;
                var dDelayType = lDelayType.ToDictionary(p => p.ID, l => l);

                // For each row, int.MinValue means the foreign key is unset. An unset key, or an
                // ID missing from its dictionary, leaves the matching display fields as they were
                // loaded.
                foreach (TaskLink tl in this)
                {
                    if (tl.IDTaskType != int.MinValue && dTaskType.ContainsKey(tl.IDTaskType))
                    {
                        tl.IDTaskTypeIcon = dTaskType[tl.IDTaskType].Icon;
                        tl.IDTaskTypeName = dTaskType[tl.IDTaskType].Name;
                        tl.IDTaskTypeColor = dTaskType[tl.IDTaskType].Color;
                        tl.SoundNotification = dTaskType[tl.IDTaskType].SoundNotification;
                    }
                    if (tl.IDDelayReturnType != int.MinValue && dDelayReturnType.ContainsKey(tl.IDDelayReturnType))
                    {
                        tl.IDDelayReturnTypeIcon = dDelayReturnType[tl.IDDelayReturnType].Icon;
                    }
                    if (tl.IDTaskState != int.MinValue && dTaskState.ContainsKey(tl.IDTaskState))
                    {
                        tl.IDTaskStateIcon = dTaskState[tl.IDTaskState].Icon;
                        tl.IDTaskStateName = dTaskState[tl.IDTaskState].DisplayText;
                    }
                    if (tl.IDObjectState != int.MinValue && dObjectState.ContainsKey(tl.IDObjectState))
                    {
                        tl.IDObjectStateIcon = dObjectState[tl.IDObjectState].Icon;
                    }
                    if (tl.IDObjectType != int.MinValue && dObjectType.ContainsKey(tl.IDObjectType))
                    {
                        tl.IDObjectTypeName = dObjectType[tl.IDObjectType].DisplayText;
                    }
                    // LastOperationType is matched against the OperationTypeX list, which fills
                    // both the icon and the display text.
                    if (tl.LastOperationType != int.MinValue && dOperationType.ContainsKey(tl.LastOperationType))
                    {
                        tl.LastOperationTypeIcon = dOperationType[tl.LastOperationType].Icon;
                        tl.LastOperationTypeName = dOperationType[tl.LastOperationType].DisplayText;
                    }
                    if (tl.IDDelayType != int.MinValue && dDelayType.ContainsKey(tl.IDDelayType))
                    {
                        tl.IDDelayTypeIcon = dDelayType[tl.IDDelayType].Icon;
                    }
                   
                }
                
            }
        }

        #endregion 

        #region DataPortal
        
        /// <summary>
        /// DataPortal entry point. The criteria object is the private Criteria built by the
        /// factories, so the cast holds for them.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            this.Fetch((Criteria)criteria);
        }
        #endregion
        
        #region Criteria

        /// <summary>
        /// Carries the two optional filters across the DataPortal. The defaults, int.MinValue and
        /// null, mean no filter.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            public int IDObject
            {
                get { return ReadProperty(IDObjectProperty); }
                private set { LoadProperty(IDObjectProperty, value); }
            }
            private static IPropertyInfo<int[]> IDTaskTableProperty = RegisterProperty<int[]>(p => p.IDTaskTable);
            public int[] IDTaskTable
            {
                get { return ReadProperty(IDTaskTableProperty); }
                private set { LoadProperty(IDTaskTableProperty, value); }
            }

            public Criteria(int idObject = int.MinValue, int[] idTaskTable = null)
            {
                IDObject = idObject;
                IDTaskTable = idTaskTable;
            }

            /// <summary>
            /// Restores the criteria from serialized data through the base class.
            /// </summary>
            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }
        #endregion
    }
}
