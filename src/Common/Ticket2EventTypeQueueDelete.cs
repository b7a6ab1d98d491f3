/*
 * Deletes the queue row for one ticket and event type as a standalone command, without loading the
 * entry first. Execute runs the delete in place when already on the server and otherwise sends the
 * command through the client DataPortal, which calls DataPortalExecute. ExecuteAsync always uses
 * the data portal. The delete calls the same pTicket2EventTypeQueue_D procedure with the same two
 * keys as Ticket2EventTypeQueue.DeleteSelf.
 */
using AvalancheX;
using AvalancheX.Data;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace VELVITO.Library.Common
{
    [Serializable()]
    public sealed class Ticket2EventTypeQueueDelete
        : AvalancheX.CommandBase<Ticket2EventTypeQueueDelete>
    {
        #region Business Properties

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
        public int IDTicket
        {
            get { return ReadProperty<int>(IDTicketProperty); }
            private set { LoadProperty<int>(IDTicketProperty, value); }
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEventTypeProperty = RegisterProperty<int>(p => p.IDEventType);
        public int IDEventType
        {
            get { return ReadProperty<int>(IDEventTypeProperty); }
            private set { LoadProperty<int>(IDEventTypeProperty, value); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Returns nothing to the caller; on the server path the private Execute runs directly on
        /// the command object built here.
        /// </summary>
        public static void Execute(int idTicket, int idEventType)
        {
            var cmd = new Ticket2EventTypeQueueDelete(idTicket, idEventType);

            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            else
                AvalancheX.Transport.Client.DataPortal.Execute<Ticket2EventTypeQueueDelete>(cmd);
        }

        public static System.Threading.Tasks.Task ExecuteAsync(int idTicket, int idEventType)
        {
            return AvalancheX.Transport.Client.DataPortal.ExecuteAsync<Ticket2EventTypeQueueDelete>(new Ticket2EventTypeQueueDelete(idTicket, idEventType));
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Private setters keep the two keys fixed once the command is built.
        /// </summary>
        private Ticket2EventTypeQueueDelete(int idTicket, int idEventType)
        {
            IDTicket = idTicket;
            IDEventType = idEventType;
        }
        #endregion

        #region Serialization Support
        private Ticket2EventTypeQueueDelete(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion

        #region Data Access - Execute

        /// <summary>
        /// Unlike DeleteSelf there is no dirty or new check, so the procedure is called every time
        /// the command runs, whether or not a matching row exists.
        /// </summary>
        private void Execute()
        {
            // get a reference to the persister
            var persister = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.IPersister>();

            // tell the persister to delete the object
            persister.Execute("pTicket2EventTypeQueue_D", new AvalancheX.Data.DataMap(2)
                .Add(IDTicketProperty, this.IDTicket)
                .Add(IDEventTypeProperty, this.IDEventType), -1, true);
        }

        protected override void DataPortalExecute()
        {
            Execute();
        }
        #endregion
    }
}
