/*
 * Closes one task, identified by its id. The static Execute builds the command and runs it
 * directly when already on the server; otherwise it sends the command through the data portal. On
 * that path, DataPortalExecute calls the private Execute. Both paths end in the same persister
 * call, pTask_Close, with the id.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Close a Task
    /// </summary>
    [Serializable]
    public sealed class TaskClose : AvalancheX.CommandBase<TaskClose>
    {
        #region Business Methods

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
        public int IDTask
        {
            get { return ReadProperty(IDTaskProperty); }
            // The setter is private and uses LoadProperty, so only the constructor assigns IDTask.
            private set { LoadProperty(IDTaskProperty, value); }
        }

        #endregion
        


        #region Factory Methods

        public static void Execute(int idTask)
        {
            var cmd = new TaskClose(idTask);
            // This server check keeps server-side callers from making an extra data portal round
            // trip.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                cmd.Execute();
            }
            else
            {
                cmd = DataPortal.Execute<TaskClose>(cmd);
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="TaskClose"/> type from being created.
        /// </summary>
        private TaskClose(int idTask) 
        {
            IDTask = idTask;
        }

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskClose"/> type.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private TaskClose(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion 
        
        #endregion

        #region Data Access

        private void Execute()
        {
            var p = ServiceProvider.GetService<IPersister>();
            // The map holds exactly one entry, the IDTask parameter that pTask_Close receives.
            var dm = new DataMap(1);
            dm.Add("IDTask", IDTask);

            p.Execute("pTask_Close", dm);
        }
        /// <summary>
        /// This data portal entry point delegates to the private Execute, so both paths share one
        /// persister call.
        /// </summary>
        protected override void DataPortalExecute()
        {
            Execute();
        }
        #endregion
    }
}
