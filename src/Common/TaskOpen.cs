/*
 * Sends a single open action for one task ID to the data layer by running the "pTask_Open"
 * procedure with that ID as its only parameter. The static Execute builds the command and, on the
 * client, runs the private Execute in-process. Elsewhere it hands the command to
 * DataPortal.Execute, whose DataPortalExecute override calls the same private Execute. Nothing is
 * returned to the caller, and the object coming back from the DataPortal call is not read.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class TaskOpen : CommandBase<TaskOpen>
    {



        #region Static Area

        #region Properties
        private static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
        /// <summary>
        /// Task: IDTask
        /// </summary>
        /// <value>The IDTask.</value>
        public int IDTask
        {
            get { return ReadProperty(IDTaskProperty); }
            private set { LoadProperty(IDTaskProperty, value); }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Відкрити завдання
        /// </summary>
        /// <param name="idTask"></param>
        public static void Execute(int idTask)
        {
            TaskOpen o = new TaskOpen(idTask);
            // Both branches end in the private Execute; only the place where it runs differs.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
                o.Execute();
            else
                o = DataPortal.Execute(o);
        }

        #endregion
        #endregion
        #region Constructors

        private TaskOpen(int idTask)
		{
        
            IDTask = idTask;
		}
        #endregion



        #region Server side methods

        #region DataAccess


        /// <summary>
        /// Execute DataAccess logic
        /// </summary>
        private void Execute()
        {
            // The IPersister is taken from the service provider at call time, and the map carries
            // IDTask as the procedure's single parameter.
            IPersister persister = ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap{
                    { "IDTask", this.IDTask }
                };
            persister.Execute("pTask_Open"
                , map);
        }
        #region Helpers

        #endregion
        #endregion



        #region DataPortal events

        /// <summary>
        /// Invoked on DataPortal::Execute() before calling DataAccess method.
        /// </summary>
        protected override void DataPortalExecute()
        {
            this.Execute();
        }

        #endregion
        #endregion

        #region Serialization Constructor

        private TaskOpen(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
