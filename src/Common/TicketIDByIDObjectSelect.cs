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
    /// Represents a task for selecting the IDTicket by IDObject
    /// </summary>
    [Serializable]
    public sealed class TicketIDByIDObjectSelect : CommandBase<TicketIDByIDObjectSelect>
    {
        #region Properties

        /// <summary>
        /// Backing field for IDProject
        /// </summary>
        private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);

        /// <summary>
        /// Backing field for IDObject
        /// </summary>
        private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);

        /// <summary>
        /// Backing field for IDTicketType
        /// </summary>
        private static IPropertyInfo<int> IDTicketTypeProperty = RegisterProperty<int>(p => p.IDTicketType);

        /// <summary>
        /// Backing field for IDTicket
        /// </summary>
        private static IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);

        /// <summary>
        /// Gets the IDProject
        /// </summary>
        public int IDProject
        {
            // The private setter lets only this class set IDProject; callers supply it through
            // Execute or ExecuteAsync.
            get => ReadProperty(IDProjectProperty);
            private set => LoadProperty(IDProjectProperty, value);
        }

        /// <summary>
        /// Gets the IDObject
        /// </summary>
        public int IDObject
        {
            get => ReadProperty(IDObjectProperty);
            private set => LoadProperty(IDObjectProperty, value);
        }

        /// <summary>
        /// Gets the IDTicketType
        /// </summary>
        public int IDTicketType
        {
            get => ReadProperty(IDTicketTypeProperty);
            private set => LoadProperty(IDTicketTypeProperty, value);
        }

        /// <summary>
        /// Gets the IDTicket
        /// </summary>
        public int IDTicket
        {
            get => ReadProperty(IDTicketProperty);
            private set => LoadProperty(IDTicketProperty, value);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Selects the IDTicket by IDObject
        /// </summary>
        /// <param name="idObject">The IDObject</param>
        /// <param name="idTicketType">The IDTicketType</param>
        /// <param name="idProject">The IDProject</param>
        /// <returns>The IDTicket</returns>
        public static int Execute(int idObject, int idTicketType, int idProject)
        {
            // Arguments are passed in object, ticket type, project order, which differs from the
            // order of the registered properties.
            var cmd = new TicketIDByIDObjectSelect(idObject, idTicketType, idProject);

            // Execute locally on server
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            // Execute in DataPortal
            else
                cmd = DataPortal.Execute(cmd);

            // On the server path, cmd is the same instance whose Execute already set IDTicket.
            return cmd.IDTicket;
        }

        /// <summary>
        /// Selects the IDTicket by IDObject
        /// </summary>
        /// <param name="idObject">The IDObject</param>
        /// <param name="idTicketType">The IDTicketType</param>
        /// <param name="idProject">The IDProject</param>
        /// <returns>The IDTicket</returns>
        public static async Task<int> ExecuteAsync(int idObject, int idTicketType, int idProject)
            => (await DataPortal.ExecuteAsync(new TicketIDByIDObjectSelect(idObject, idTicketType, idProject))).IDTicket;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="TicketIDByIDObjectSelect"/>
        /// </summary>
        /// <param name="idObject">The IDObject</param>
        /// <param name="idTicketType">The IDTicketType</param>
        /// <param name="idProject">The IDProject</param>
        private TicketIDByIDObjectSelect(int idObject, int idTicketType, int idProject)
        {
            // IDTicket is not set here; it stays at its default until Execute or the data portal
            // fills it in.
            this.IDObject = idObject;
            this.IDTicketType = idTicketType;
            this.IDProject = idProject;
        }

        /// <summary>
        /// Initializes a new <see cref="TicketIDByIDObjectSelect"/>. Necessary for BinaryFormatter serialization!
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        private TicketIDByIDObjectSelect(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Selects the IDTicket by IDObject
        /// </summary>
        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            var dm = new DataMap(4)
            {
                { "IDObject", this.IDObject },
                { "IDTicketType", this.IDTicketType },
                { "IDProject", this.IDProject },
                { ("IDTicket", typeof(int)), null }
            };
            persister.Execute("pTicketIDByIDObject_S", dm, -1, false);
            // The cast throws if the procedure leaves the output null, for example when no ticket
            // matches, because a null cannot be unboxed to int.
            this.IDTicket = (int)dm["IDTicket"];
        }

        /// <summary>
        /// Selects the IDTicket by IDObject
        /// </summary>
        protected override void DataPortalExecute()
        {
            // On the data portal's server side, this runs the same local Execute, so both paths
            // call the same stored procedure with the same parameters.
            this.Execute();
        }

        #endregion
    }
}
