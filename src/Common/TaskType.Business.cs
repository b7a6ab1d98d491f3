/*
 * A lookup list of task types whose entries are TaskTypeEntry objects. Get(code) fills it by
 * passing the code in the base class's Criteria to Fetch, in-process on the client and through
 * DataPortal.Fetch elsewhere. Rows become entries through TaskTypeEntry.Get, which this class
 * hands to the base as its row factory.
 */
using System;
using AvalancheX;
using AvalancheX.Tools;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Довідник TaskType
    /// </summary>
    [Serializable]
    public sealed class TaskType : DialBase<TaskType,TaskTypeEntry>
    {
        #region Overrides

        //Создает новый элемент справочника и добавляет его в список
        public override IDialEntry GetNewEntry()
        {
            // The new entry is added to this list before it is returned, so the caller edits an
            // item that is already in the collection.
            var child = TaskTypeEntry.New();
            this.Add(child);
            return child;
        }
        protected override Func<DataMap, TaskTypeEntry> GetGetChildMethod()
        {
            return TaskTypeEntry.Get;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method for Get With parameters
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static TaskType Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                TaskType c = new TaskType();
                c.Fetch(new DialBase<TaskType,TaskTypeEntry>.Criteria(code));
                return c;
            }
            else
                return DataPortal.Fetch<TaskType>(new DialBase<TaskType,TaskTypeEntry>.Criteria(code));
        }
        #endregion

        #region Constructors

        private TaskType()
        { /* require use of factory methods */ }

        #endregion

        #region Serialization Constructor

        private TaskType(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    } 
}
