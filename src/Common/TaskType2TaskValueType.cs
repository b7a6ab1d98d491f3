/*
 * Loads the list of TaskType2TaskValueTypeEntry rows for a code. On the server it fetches in
 * place, and elsewhere it routes the same Criteria through the client data portal. GetNewEntry
 * creates a blank entry and appends it, and GetGetChildMethod gives the base class the per-row
 * factory that turns each DataMap into an entry.
 */
using System;
using AvalancheX.Tools;
using AvalancheX.Security;
using System.Runtime.Serialization;
using AvalancheX.Data;

namespace VELVITO.Library.Common
{
    [Serializable]
    public class TaskType2TaskValueType : DialBase<TaskType2TaskValueType, TaskType2TaskValueTypeEntry>
    {
        public override IDialEntry GetNewEntry()
        {
            TaskType2TaskValueTypeEntry item = TaskType2TaskValueTypeEntry.New();
            this.Add(item);
            return item;
        }

        protected override Func<DataMap, TaskType2TaskValueTypeEntry> GetGetChildMethod()
        {
            return TaskType2TaskValueTypeEntry.Get;
        }

        #region Factory Methods

        public static TaskType2TaskValueType Get(string code)
        {
            // On the server the new object is filled directly; otherwise the portal builds and
            // returns the fetched copy.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                TaskType2TaskValueType obj = new TaskType2TaskValueType();
                obj.Fetch(new Criteria(code));
                return obj;
            }
            else
                return AvalancheX.Transport.Client.DataPortal.Fetch<TaskType2TaskValueType>(new Criteria(code));
        }

        public static System.Threading.Tasks.Task<TaskType2TaskValueType> GetAsync(string code)
        {
            // Unlike Get, this always goes through the portal and never takes the server shortcut.
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<TaskType2TaskValueType>(new Criteria(code));
        }
        private TaskType2TaskValueType() : base() { }

        private TaskType2TaskValueType(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }

}
