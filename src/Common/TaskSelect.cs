using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Отримати список ID завдань, що авоплюються під фльтром типів завдань, пов'язаних з об'єктами контрольованою таблицей
    /// </summary>
    [Serializable]
    public sealed class TaskSelect : CommandBase<TaskSelect>
    {



        #region Static Area

        #region Properties
        private static IPropertyInfo<int[]> IDTicketTableProperty = RegisterProperty<int[]>(p => p.IDTicketTable);
        /// <summary>
        /// Task: IDTick - це зв'зок таблиці-фільтра об'єктів, по яких потрібно вибирати завдання
        /// </summary>
        /// <value>1 member(-s), the <see cref="int[]" />.</value>
        public int[] IDTicketTable
        {
            get { return ReadProperty(IDTicketTableProperty); }
            private set { LoadProperty(IDTicketTableProperty, value); }
        }
        private static IPropertyInfo<int[]> IDTaskTypeTableProperty = RegisterProperty<int[]>(p => p.IDTaskTypeTable);
        /// <summary>
        /// Task: IDTask - таблиця фильтра типу завдання
        /// </summary>
        /// <value>1 member(-s), the <see cref="int[]" />.</value>
        public int[] IDTaskTypeTable
        {
            get { return ReadProperty(IDTaskTypeTableProperty); }
            private set { LoadProperty(IDTaskTypeTableProperty, value); }
        }
        private static IPropertyInfo<Tuple<int, int>[]> ResultProperty = RegisterProperty<Tuple<int, int>[]>(p => p.Result);
        /// <summary>
        /// Task: Result
        /// </summary>
        /// <value>The Result.</value>
        public Tuple<int, int>[] Result
        {
            get { return ReadProperty(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Executes <see cref="TaskSelect" /> and returns the (IDTicket, IDTask) pairs.
        /// </summary>
        /// <param name="idTicketTable"></param>
        /// <param name="idTaskTypeTable"></param>
        /// <returns>The (IDTicket, IDTask) pairs.</returns>
        public static Tuple<int, int>[] Execute(int[] idTicketTable, int[] idTaskTypeTable)
        {
            // Result is read from the returned command on the portal path, because the portal
            // sends back a new instance that holds the loaded result.
            TaskSelect o = new TaskSelect(idTicketTable, idTaskTypeTable);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
                o.Execute();
            else
                o = DataPortal.Execute(o);

            return o.Result;
        }

        #endregion
        #endregion
        #region Constructors

        private TaskSelect(
            int[] idTicketTable,
            int[] idTaskTypeTable)
            : this()
        {
            IDTicketTable = idTicketTable;
            IDTaskTypeTable = idTaskTypeTable;
        }

        private TaskSelect()
        { }


        #endregion



        #region Server side methods

        #region DataAccess


        /// <summary>
        /// Execute DataAccess logic
        /// </summary>
        private void Execute()
        {
            var result = new List<Tuple<int, int>>();

            IPersister persister = ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap
			{
					{ "IDTicketTable", this.IDTicketTable },
					{ "IDTaskTypeTable", this.IDTaskTypeTable },
			};
            // Each row must hold IDTicket and IDTask as int; the casts below throw otherwise.
            foreach (DataMap r in persister.Fetch("pTaskSelect_S"
                ,
                new DataMapping[]
                {
                    ("IDTicket", typeof(int)),
                    ("IDTask", typeof(int))
                },
                map))
            {
                // The pairs keep the row order of the procedure, and duplicates are kept.
                result.Add(new Tuple<int, int>((int)r["IDTicket"], (int)r["IDTask"]));
            }

            // An empty result gives an empty array, never null.
            this.LoadProperty(ResultProperty, result.ToArray());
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

        private TaskSelect(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
