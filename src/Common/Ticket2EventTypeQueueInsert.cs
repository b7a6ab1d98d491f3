using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Represents a task for inserting a record into the Ticket2EventTypeQueue
    /// </summary>
    [Serializable]
    public sealed class Ticket2EventTypeQueueInsert : CommandBase<Ticket2EventTypeQueueInsert>
    {
        #region Properties

        /// <summary>
        /// Backing field for IDTicket
        /// </summary>
        private static IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);

        /// <summary>
        /// Backing field for IDEventType
        /// </summary>
        private static IPropertyInfo<int> IDEventTypeProperty = RegisterProperty<int>(p => p.IDEventType);

        /// <summary>
        /// Gets the IDTicket
        /// </summary>
        public int IDTicket
        {
            // Private setters keep the command's inputs fixed once the constructor has set them.
            get => ReadProperty(IDTicketProperty);
            private set => LoadProperty(IDTicketProperty, value);
        }

        /// <summary>
        /// Gets the IDEventType
        /// </summary>
        public int IDEventType
        {
            get => ReadProperty(IDEventTypeProperty);
            private set => LoadProperty(IDEventTypeProperty, value);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Inserts a record into the Ticket2EventTypeQueue
        /// </summary>
        /// <param name="idTicket">The IDTicket</param>
        /// <param name="idEventType">The IDEventType</param>
        public static void Execute(int idTicket, int idEventType)
        {
            // The command object is built the same way on both paths, so the parameters travel
            // with it when it is serialized to the data portal.
            var cmd = new Ticket2EventTypeQueueInsert(idTicket, idEventType);

            // Execute locally on server
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            // Execute in DataPortal
            else
                _ = DataPortal.Execute(cmd);
        }

        /// <summary>
        /// Inserts a record into the Ticket2EventTypeQueue
        /// </summary>
        /// <param name="idTicket">The IDTicket</param>
        /// <param name="idEventType">The IDEventType</param>
        public static System.Threading.Tasks.Task ExecuteAsync(int idTicket, int idEventType)
        {
            // The async variant always goes through the data portal, even on the server, so it
            // does not take the local shortcut the synchronous Execute uses.
            return DataPortal.ExecuteAsync(new Ticket2EventTypeQueueInsert(idTicket, idEventType));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="Ticket2EventTypeQueueInsert"/>
        /// </summary>
        /// <param name="idTicket">The IDTicket</param>
        /// <param name="idEventType">The IDEventType</param>
        private Ticket2EventTypeQueueInsert(int idTicket, int idEventType)
        {
            // Values are loaded through LoadProperty in the private setters, so the registered
            // properties carry them when the command is serialized.
            this.IDTicket = idTicket;
            this.IDEventType = idEventType;
        }

        /// <summary>
        /// Initializes a new <see cref="Ticket2EventTypeQueueInsert"/>. Necessary for BinaryFormatter serialization!
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        private Ticket2EventTypeQueueInsert(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts a record into the Ticket2EventTypeQueue
        /// </summary>
        private void Execute()
        {
            // This branch runs on the server only, so IPersister has to be registered with the
            // ServiceProvider there.
            var persister = ServiceProvider.GetService<IPersister>();
            var dm = new DataMap(2)
            {
                { "IDTicket", this.IDTicket },
                { "IDEventType", this.IDEventType }
            };
            // The -1 and true arguments are passed straight to IPersister.Execute; the queue
            // insert gets no output parameter back, unlike the select commands, which pass false.
            persister.Execute("pTicket2EventTypeQueue_I", dm, -1, true);
        }

        /// <summary>
        /// Inserts a record into the Ticket2EventTypeQueue
        /// </summary>
        protected override void DataPortalExecute()
        {
            this.Execute();
        }

        #endregion
    }
}
