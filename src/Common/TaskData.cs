using System;
using System.Linq.Expressions;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business;
using BRATEREX.Library.Properties;
using AvalancheX.Business.FieldManager;
using AvalancheX.Common;
using System.ComponentModel;
using AvalancheX.Transport.Client;
using AvalancheX.Components;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Serializable so the object can cross the data portal between client and server. All loaded
    /// values travel with it.
    /// </summary>
    [Serializable()]
    public class TaskData : BusinessBase<TaskData>
    {
        #region Business methods

        #region Properties

        #region IDTicket
        private static IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
        /// <summary>
        /// Getes the property value of IDTicket property.
        /// </summary>
        public int IDTicket
        {
            get { return ReadProperty(IDTicketProperty); }
        }
        #endregion

        #region IDTask
        private static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
        /// <summary>
        /// Getes the property value of IDTask property.
        /// </summary>
        public int IDTask
        {
            get { return ReadProperty(IDTaskProperty); }
        }
        #endregion

        #region IDTaskGroup
        private static IPropertyInfo<int> IDTaskGroupProperty = RegisterProperty<int>(p => p.IDTaskGroup, Resources.TaskGroup_IDTaskGroup);
        /// <summary>
        /// Getes the property value of IDTaskGroup property.
        /// </summary>
        public int IDTaskGroup
        {
            get { return ReadProperty(IDTaskGroupProperty); }
        }
        #endregion

        #region IDTaskType

        private static IPropertyInfo<int> IDTaskTypeProperty = RegisterProperty<int>(p => p.IDTaskType, Resources.Task_IDTaskType);
        /// <summary>
        /// Getes the property value of IDTaskType property.
        /// </summary>
        public int IDTaskType
        {
            get { return ReadProperty(IDTaskTypeProperty); }
        }

        #endregion

        #region IDTaskTypeIcon

        /// <summary>
        /// The icon, name and colour entries share the task type's display name from Resources, so
        /// validation and display text refer to them as the same field.
        /// </summary>
        private static IPropertyInfo<string> IDTaskTypeIconProperty = RegisterProperty<string>(p => p.IDTaskTypeIcon, Resources.Task_IDTaskType);
        /// <summary>
        /// Getes the property value of IDTaskTypeIcon property.
        /// </summary>
        public string IDTaskTypeIcon
        {
            get { return ReadProperty(IDTaskTypeIconProperty); }
            // Setters like this one are internal and use LoadProperty, which stores the value
            // directly. They let assembly code fill display values such as icons and names after
            // loading.
            internal set { LoadProperty(IDTaskTypeIconProperty, value); }
        }

        #endregion

        #region IDTaskTypeName

        private static IPropertyInfo<string> IDTaskTypeNameProperty = RegisterProperty<string>(p => p.IDTaskTypeName, Resources.Task_IDTaskType);
        /// <summary>
        /// Getes the property value of IDTaskTypeName property.
        /// </summary>
        public string IDTaskTypeName
        {
            get { return ReadProperty(IDTaskTypeNameProperty); }
            internal set { LoadProperty(IDTaskTypeNameProperty, value); }
        }

        #endregion

        #region IDTaskTypeColor

        private static IPropertyInfo<string> IDTaskTypeColorProperty = RegisterProperty<string>(p => p.IDTaskTypeColor, Resources.Task_IDTaskType);
        /// <summary>
        /// Getes the property value of IDTaskTypeColor property.
        /// </summary>
        public string IDTaskTypeColor
        {
            get { return ReadProperty(IDTaskTypeColorProperty); }
            internal set { LoadProperty(IDTaskTypeColorProperty, value); }
        }

        #endregion

        #region IDDelayReturnType

        private static IPropertyInfo<int> IDDelayReturnTypeProperty = RegisterProperty<int>(p => p.IDDelayReturnType, Resources.Task_IDDelayReturnType);
        /// <summary>
        /// Getes the property value of IDDelayReturnType property.
        /// </summary>
        public int IDDelayReturnType
        {
            get { return ReadProperty(IDDelayReturnTypeProperty); }
        }

        #endregion

        #region IDDelayReturnTypeIcon

        private static IPropertyInfo<string> IDDelayReturnTypeIconProperty = RegisterProperty<string>(p => p.IDDelayReturnTypeIcon, Resources.Task_IDDelayReturnType);
        /// <summary>
        /// Getes the property value of IDDelayReturnTypeIcon property.
        /// </summary>
        public string IDDelayReturnTypeIcon
        {
            get { return ReadProperty(IDDelayReturnTypeIconProperty); }
            internal set { LoadProperty(IDDelayReturnTypeIconProperty, value); }
        }

        #endregion

        #region IDTaskState

        /// <summary>
        /// Protected, unlike most property fields here, so derived classes can read or load the
        /// state directly.
        /// </summary>
        protected static IPropertyInfo<int> IDTaskStateProperty = RegisterProperty<int>(p => p.IDTaskState, Resources.Task_IDTaskState);
        /// <summary>
        /// Getes the property value of IDTaskState property.
        /// </summary>
        public int IDTaskState
        {
            get { return ReadProperty(IDTaskStateProperty); }
        }

        #endregion

        #region IDTaskStateIcon

        private static IPropertyInfo<string> IDTaskStateIconProperty = RegisterProperty<string>(p => p.IDTaskStateIcon, Resources.Task_IDTaskState);
        /// <summary>
        /// Getes the property value of IDTaskStateIcon property.
        /// </summary>
        public string IDTaskStateIcon
        {
            get { return ReadProperty(IDTaskStateIconProperty); }
            internal set { LoadProperty(IDTaskStateIconProperty, value); }
        }

        #endregion

        #region IDTaskStateName

        private static IPropertyInfo<string> IDTaskStateNameProperty = RegisterProperty<string>(p => p.IDTaskStateName, Resources.Task_IDTaskState);
        /// <summary>
        /// Getes the property value of IDTaskStateName property.
        /// </summary>
        public string IDTaskStateName
        {
            get { return ReadProperty(IDTaskStateNameProperty); }
            internal set { LoadProperty(IDTaskStateNameProperty, value); }
        }

        #endregion

        #region TaskAge

        /// <summary>
        /// Age is held in whole minutes. The formatted and TimeSpan properties below derive from it
        /// and are never stored.
        /// </summary>
        private static IPropertyInfo<int> TaskAgeProperty = RegisterProperty<int>(p => p.TaskAge, Resources.TaskUserQueue_TaskAge);
        /// <summary>
        /// Gets the TaskAge property value.
        /// </summary>
        public int TaskAge
        {
            get { return ReadProperty(TaskAgeProperty); }
        }

        #endregion

        #region TaskAgeFormatted

        /// <summary>
        /// Registered for the display name only. The getter computes its value and never reads this
        /// field.
        /// </summary>
        private static IPropertyInfo<string> TaskAgeFormattedProperty = RegisterProperty<string>(p => p.TaskAgeFormatted, Resources.TaskUserQueue_TaskAge);
        /// <summary>
        /// Gets the TaskAgeFormatted property value.
        /// </summary>
        public string TaskAgeFormatted
        {
            get
            {
                // The custom format string prints only the magnitude of each part, so the sign is
                // added separately below. Days stay separate from hours: 1500 minutes gives "1 d 1
                // h 0 m " with a trailing space.
                TimeSpan taskTimeSpan = TimeSpan.FromMinutes(this.TaskAge);
                string result = taskTimeSpan.ToString("d' d 'h' h 'm' m '");
                // Without this, -90 minutes would show as "0 d 1 h 30 m ", the same as +90. With
                // it, the text becomes "-0 d 1 h 30 m ".
                if (this.TaskAge < 0)
                    result = "-" + result;
                return result;
            }
        }

        #endregion

        #region TaskAgeTimeSpan

        /// <summary>
        /// Registered for the display name only. The value is always computed from TaskAge.
        /// </summary>
        private static IPropertyInfo<TimeSpan?> TaskAgeTimeSpanProperty = RegisterProperty<TimeSpan?>(p => p.TaskAgeTimeSpan, Resources.TaskUserQueue_TaskAge);
        /// <summary>
        /// Gets the TaskAgeTimeSpan property value.
        /// </summary>
        public TimeSpan? TaskAgeTimeSpan
        {
            get
            {
                // int.MinValue is read as "no age". Callers get null rather than a span of about
                // -4 years.
                if (this.TaskAge == int.MinValue) return null;
                // The minutes argument may be larger than 59: 1500 minutes gives 1 day 1 hour.
                // Negative values give negative spans.
                return new TimeSpan(0, this.TaskAge, 0);
            }
        }

        #endregion

        #region NormRestTime

        /// <summary>
        /// Remaining standard time in minutes. Zero or less means the time has run out; see
        /// IsNormRestTimeExpired.
        /// </summary>
        private static IPropertyInfo<int> NormRestTimeProperty = RegisterProperty<int>(p => p.NormRestTime, Resources.TaskUserQueue_NormRestTime);
        /// <summary>
        /// Gets the NormRestTime property value.
        /// </summary>
        public int NormRestTime
        {
            get { return ReadProperty(NormRestTimeProperty); }
        }

        #endregion

        #region NormRestFormatted

        /// <summary>
        /// Registered for the display name only. The text is built from NormRestTime on every read.
        /// </summary>
        private static IPropertyInfo<string> NormRestFormattedProperty = RegisterProperty<string>(p => p.NormRestFormatted, Resources.TaskUserQueue_NormRestTime);
        /// <summary>
        /// Gets the NormRestFormatted property value.
        /// </summary>
        public string NormRestFormatted
        {
            get
            {
                // Formatted the same way as TaskAgeFormatted. -30 minutes gives "-0 d 0 h 30 m ",
                // and 2880 minutes gives "2 d 0 h 0 m ".
                TimeSpan normRestTimeSpan = TimeSpan.FromMinutes(this.NormRestTime);
                string result = normRestTimeSpan.ToString("d' d 'h' h 'm' m '");
                // The sign is added by hand because the custom TimeSpan format drops it.
                if (this.NormRestTime < 0)
                    result = "-" + result;
                return result;
            }
        }

        /// <summary>
        /// Shows the remaining standard time as plain minutes, for example 45 gives "45 m". Only
        /// the negative side is capped.
        /// </summary>
        public string NormRestFormattedMinutes
        {
            get
            {
                // Values below -9999 collapse to one fixed text, so -12000 gives "-9999 m". -9999
                // itself still goes through the normal path. Positive values are never capped.
                if (this.NormRestTime < -9999)
                    return "-9999 m";

                return this.NormRestTime.ToString() + " m";
            }
        }

        #endregion

        #region IsNormRestTimeExpired

        /// <summary>
        /// Returns true if the Task has normrest timeout expired.
        /// </summary>
        public bool IsNormRestTimeExpired
        {
            get
            {
                // Zero counts as expired, so a task with exactly 0 minutes left is already shown
                // as overdue.
                return (this.NormRestTime <= 0);
            }
        }

        #endregion

        #region IsNormRestTimeExpiredIcon

        /// <summary>
        /// Returns icon with status image
        /// </summary>
        public string IsNormRestTimeExpiredIcon
        {
            get
            {
                // The icon depends only on IsNormRestTimeExpired. Changing that rule also changes
                // which icon is shown.
                if (!this.IsNormRestTimeExpired)
                    return "ID:0016";
                else
                    return "ID:5120";
            }
        }

        #endregion

        #region IDObject

        private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject, Resources.Ticket_IDObject);
        /// <summary>
        /// Gets the IDObject property value.
        /// </summary>
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
        }

        #endregion

        #region ObjectDescription

        protected static IPropertyInfo<string> ObjectDescriptionProperty = RegisterProperty<string>(p => p.ObjectDescription, Resources.Ticket_IDObject);
        /// <summary>
        /// Gets the ObjectDescription property value.
        /// </summary>
        public string ObjectDescription
        {
            get { return ReadProperty(ObjectDescriptionProperty); }
        }

        #endregion

        #region IDObjectType

        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, Resources.TaskData_IDObjectType);
        /// <summary>
        /// Gets the IDObjectType property value.
        /// </summary>
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        #endregion

        #region IDObjectTypeName

        private static IPropertyInfo<string> IDObjectTypeNameProperty = RegisterProperty<string>(p => p.IDObjectTypeName, Resources.TaskData_IDObjectType);
        /// <summary>
        /// Gets the IDObjectTypeName property value.
        /// </summary>
        public string IDObjectTypeName
        {
            get { return ReadProperty(IDObjectTypeNameProperty); }
            internal set { LoadProperty(IDObjectTypeNameProperty, value); }
        }

        #endregion

        #region IDObjectState

        private static IPropertyInfo<int> IDObjectStateProperty = RegisterProperty<int>(p => p.IDObjectState, Resources.TaskData_IDObjectState);
        /// <summary>
        /// Gets the IDObjectState property value.
        /// </summary>
        public int IDObjectState
        {
            get { return ReadProperty(IDObjectStateProperty); }
        }

        #endregion

        #region IDObjectStateIcon

        private static IPropertyInfo<string> IDObjectStateIconProperty = RegisterProperty<string>(p => p.IDObjectStateIcon, Resources.TaskData_IDObjectState);
        /// <summary>
        /// Gets the IDObjectStateIcon property value.
        /// </summary>
        public string IDObjectStateIcon
        {
            get { return ReadProperty(IDObjectStateIconProperty); }
            internal set { LoadProperty(IDObjectStateIconProperty, value); }
        }

        #endregion

        #region TicketSource

        private static IPropertyInfo<string> TicketSourceProperty = RegisterProperty<string>(p => p.TicketSource, Resources.Ticket_Source);
        /// <summary>
        /// Gets the TicketSource property value.
        /// </summary>
        public string TicketSource
        {
            get { return ReadProperty(TicketSourceProperty); }
        }

        #endregion

        #region TicketDescription

        protected static IPropertyInfo<string> TicketDescriptionProperty = RegisterProperty<string>(p => p.TicketDescription, Resources.Ticket_Description);
        /// <summary>
        /// Gets the TicketDescription property value.
        /// </summary>
        public string TicketDescription
        {
            get { return ReadProperty(TicketDescriptionProperty); }
        }

        #endregion

        #region Description

        protected static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, Resources.Task_Description);
        /// <summary>
        /// Gets the Description property value.
        /// </summary>
        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
        }

        #endregion

        #region LastOperationType

        private static IPropertyInfo<int> LastOperationTypeProperty = RegisterProperty<int>(p => p.LastOperationType, Resources.TaskUserQueue_LastOperationType);
        /// <summary>
        /// Gets the LastOperationType property value.
        /// </summary>
        public int LastOperationType
        {
            get { return ReadProperty(LastOperationTypeProperty); }
        }

        #endregion

        #region LastOperationTypeIcon

        private static IPropertyInfo<string> LastOperationTypeIconProperty = RegisterProperty<string>(p => p.LastOperationTypeIcon, Resources.TaskUserQueue_LastOperationType);
        /// <summary>
        /// Gets the LastOperationTypeIcon property value.
        /// </summary>
        public string LastOperationTypeIcon
        {
            get { return ReadProperty(LastOperationTypeIconProperty); }
            internal set { LoadProperty(LastOperationTypeIconProperty, value); }
        }

        #endregion

        #region LastOperationTypeName

        private static IPropertyInfo<string> LastOperationTypeNameProperty = RegisterProperty<string>(p => p.LastOperationTypeName, Resources.TaskUserQueue_LastOperationType);
        /// <summary>
        /// Gets the LastOperationTypeName property value.
        /// </summary>
        public string LastOperationTypeName
        {
            get { return ReadProperty(LastOperationTypeNameProperty); }
            internal set { LoadProperty(LastOperationTypeNameProperty, value); }
        }

        #endregion

        #region LastOperationTime

        private static IPropertyInfo<DateTime> LastOperationTimeProperty = RegisterProperty<DateTime>(p => p.LastOperationTime, Resources.TaskUserQueue_LastOperationTime);
        /// <summary>
        /// Gets the LastOperationTime property value.
        /// </summary>
        public DateTime LastOperationTime
        {
            get { return ReadProperty(LastOperationTimeProperty); }
        }

        #endregion

        #region LastOperationDescription

        protected static IPropertyInfo<string> LastOperationDescriptionProperty = RegisterProperty<string>(p => p.LastOperationDescription, Resources.TaskUserQueue_LastOperationDescription);
        /// <summary>
        /// Gets the LastOperationDescription property value.
        /// </summary>
        public string LastOperationDescription
        {
            get { return ReadProperty(LastOperationDescriptionProperty); }
        }

        #endregion

        #region LastOperationUser

        private static IPropertyInfo<int> LastOperationUserProperty = RegisterProperty<int>(p => p.LastOperationUser, Resources.TaskUserQueue_LastOperationUser);
        /// <summary>
        /// Gets the LastOperationUser property value.
        /// </summary>
        public int LastOperationUser
        {
            get { return ReadProperty(LastOperationUserProperty); }
        }

        #endregion

        #region IDDelayType

        private static IPropertyInfo<int> IDDelayTypeProperty = RegisterProperty<int>(p => p.IDDelayType, Resources.Task_IDDelayType);
        /// <summary>
        /// Gets the IDDelayType property value.
        /// </summary>
        public int IDDelayType
        {
            get { return ReadProperty(IDDelayTypeProperty); }
        }

        #endregion

        #region IDDelayTypeIcon

        private static IPropertyInfo<string> IDDelayTypeIconProperty = RegisterProperty<string>(p => p.IDDelayTypeIcon, Resources.Task_IDDelayType);
        /// <summary>
        /// Gets the IDDelayTypeIcon property value.
        /// </summary>
        public string IDDelayTypeIcon
        {
            get { return ReadProperty(IDDelayTypeIconProperty); }
            internal set { LoadProperty(IDDelayTypeIconProperty, value); }
        }

        #endregion

        #region DelayTime

        /// <summary>
        /// DateTime.MinValue here means the task has no delay; IsDelayed relies on that.
        /// </summary>
        private static IPropertyInfo<DateTime> DelayTimeProperty = RegisterProperty<DateTime>(p => p.DelayTime, Resources.TaskUserQueue_DelayTime);
        /// <summary>
        /// Gets the DelayTime property value.
        /// </summary>
        public DateTime DelayTime
        {
            get { return ReadProperty(DelayTimeProperty); }
        }

        #endregion

        #region DelayTimeRemainingFormatted

        public string DelayTimeRemainingFormatted
        {
            get
            {
                // Remaining delay is measured against DateTimeSupport.CESTNow, not the local
                // clock. DelayTime must therefore be stored in the same time base. When there is
                // no delay, DelayTime is DateTime.MinValue, so this gives a large negative span.
                TimeSpan delayTimeSpan = this.DelayTime - DateTimeSupport.CESTNow;
                string result = delayTimeSpan.ToString("d' d 'h' h 'm' m '");
                // The check uses TotalSeconds, so an overrun of 30 seconds is already negative. It
                // shows as "-0 d 0 h 0 m " even though every printed part is zero.
                if (delayTimeSpan.TotalSeconds < 0)
                    result = "-" + result;
                return result;
            }
        }

        #endregion

        #region IsDelayed

        /// <summary>
        /// Return true if task is delayed
        /// </summary>
        public bool IsDelayed
        {
            get
            {
                // DateTime.MinValue is the marker for "no delay". Any other value, including one
                // in the past, counts as delayed.
                return (this.DelayTime != DateTime.MinValue);
            }
        }

        #endregion

        #region CreateTime

        private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.Object_CreateTime);
        /// <summary>
        /// Gets the CreateTime property value.
        /// </summary>
        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }

        #endregion

        #region IDUserAssigned

        private static IPropertyInfo<int> IDUserAssignedProperty = RegisterProperty<int>(p => p.IDUserAssigned, Resources.Task_IDUserAssigned);
        /// <summary>
        /// Gets the IDUserAssigned property value.
        /// </summary>
        public int IDUserAssigned
        {
            get { return ReadProperty(IDUserAssignedProperty); }
        }

        #endregion

        #region IDOwner

        private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
        /// <summary>
        /// Gets the IDOwner property value.
        /// </summary>
        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
        }

        #endregion

        #region IDContactScope

        private static IPropertyInfo<int> IDContactScopeProperty = RegisterProperty<int>(p => p.IDContactScope, Resources.Task_IDContactScope);
        /// <summary>
        /// Gets the IDContactScope property value.
        /// </summary>
        public int IDContactScope
        {
            get { return ReadProperty(IDContactScopeProperty); }
        }

        #endregion

        #region ContactScopeName

        private static IPropertyInfo<string> ContactScopeNameProperty = RegisterProperty<string>(p => p.ContactScopeName, Resources.Task_IDContactScope);
        /// <summary>
        /// Gets the ContactScopeName property value.
        /// </summary>
        public string ContactScopeName
        {
            get { return ReadProperty(ContactScopeNameProperty); }
        }

        #endregion

        #region SoundNotification

        private static IPropertyInfo<string> SoundNotificationProperty = RegisterProperty<string>(p => p.SoundNotification);
        /// <summary>
        /// Gets the SoundNotification property value.
        /// </summary>
        public string SoundNotification
        {
            get { return ReadProperty(SoundNotificationProperty); }
            internal set { LoadProperty(SoundNotificationProperty, value); }
        }

        #endregion

        #region PrevAssignmentUser

        private static IPropertyInfo<int> PrevAssignmentUserProperty = RegisterProperty<int>(p => p.PrevAssignmentUser, Resources.TaskData_PrevAssignmentUser);
        /// <summary>
        /// Gets the PrevAssignmentUser property value.
        /// </summary>
        public int PrevAssignmentUser
        {
            get { return ReadProperty(PrevAssignmentUserProperty); }
        }

        #endregion

        #endregion

        #region Business Rules

        /// <summary>
        /// Add business rules
        /// </summary>
        protected override void AddBusinessRules()
        {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Asynchronousn call
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<TaskData>> callback, int idTask)
        {
            // The callback receives the loaded object or the error once the background fetch
            // completes. Nothing is returned to the caller.
            DataPortal.BeginFetch<TaskData>(new FetchCriteria(idTask), callback);
        }

        /// <summary>
        /// Factory method. Loads a <see cref="TaskData"/> object.
        /// </summary>
        public static TaskData Get(int idTask)
        {
            // Blocks until the fetch finishes. On a client this means a data portal round trip.
            return Get(new FetchCriteria(idTask));
        }

        /// <summary>
        /// Shared by the synchronous Get overload. The asynchronous overload goes through
        /// DataPortal.BeginFetch directly and does not pass this check.
        /// </summary>
        private static TaskData Get(FetchCriteria criteria)
        {
            // Code already running on the server builds and fills the object in place, without
            // another data portal call. Everywhere else the data portal does the fetch.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                TaskData result = new TaskData();
                // Fetch marks the object old, so the result is not treated as new or dirty.
                result.Fetch(criteria);
                return result;
            }
            else return DataPortal.Fetch<TaskData>(criteria);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskData"/> class.
        /// Used by MobileFormatter.
        /// </summary>
        protected TaskData()
        {
            /* empty */
        }

        /// <summary>
        /// Used by the server side data portal for creating this object
        /// </summary>
        /// <param name="map">DataMap with values to load from</param>
        protected TaskData(DataMap map)
        {
            // Builds the object from a row that is already loaded, with no database call. The
            // row's field names must match the registered property names.
            Fetch(map);
        }

        /// <summary>
        /// Used by the MobileFormatter serialization logic
        /// to re-create an instance of this type of object.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected TaskData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Loads the single task row through the stored procedure named here, keyed by the
        /// criteria's IDTask.
        /// </summary>
        private void Fetch(FetchCriteria criteria)
        {
            // The criteria object carries only IDTask. The stored procedure's parameters must
            // match that property.
            base.Fetch("pTaskData_S", criteria);
            // Marks the loaded object as an existing, unchanged record, so it is not treated as
            // new after loading.
            MarkOld();
        }

        /// <summary>
        /// Executes a fetch operation
        /// </summary>
        /// <param name="map">Values to load from data map</param>
        protected virtual void Fetch(DataMap map)
        {
            // load root values for objects
            FetchValues(map);

            // we are done
            MarkOld();
        }

        /// <summary>
        /// The data portal hands over criteria typed as object. Only FetchCriteria is expected
        /// here, and any other type throws InvalidCastException at the cast.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            // Routes the data portal fetch to the same path as the server-side direct fetch, so
            // both end in MarkOld.
            Fetch((FetchCriteria)criteria);
        }

        /// <summary>
        /// Criteria for TaskData object fetch by IDTask
        /// </summary>
        [Serializable()]
        protected class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            #region Business methods

            #region IDTask

            /// <summary>
            /// The criteria stores IDTask as a registered property so that it travels with the
            /// criteria when the data portal serializes it.
            /// </summary>
            protected static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
            /// <summary>
            /// Gets the value. Value is Non-Null
            /// </summary>
            public int IDTask
            {
                get { return ReadProperty(IDTaskProperty); }
                // The setter is private, so IDTask is fixed once the constructor has run.
                private set { LoadProperty(IDTaskProperty, value); }
            }

            #endregion

            #endregion


            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="FetchCriteria"/> class.
            /// </summary>
            /// <param name="idTask"></param>
            public FetchCriteria(int idTask)
            {
                // Any int is accepted here. Whether the task exists is only found out when the
                // fetch runs.
                this.IDTask = idTask;
            }

            /// <summary>
            /// Used by the MobileFormatter serialization logic
            /// to re-create an instance of this type of object.
            /// </summary>
            /// <param name="info">Serialization info.</param>
            /// <param name="context">Streaming context.</param>
            protected FetchCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            #endregion
        }

        #endregion

        #endregion
    }
}
