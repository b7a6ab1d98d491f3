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
    /// Represents a task for selecting the IDTicket by Source
    /// </summary>
    [Serializable]
    public sealed class TicketIDBySourceSelect : CommandBase<TicketIDBySourceSelect>
    {
        #region Properties

        /// <summary>
        /// Backing field for IDProject
        /// </summary>
        private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);

        /// <summary>
        /// Backing field for Source
        /// </summary>
        private static IPropertyInfo<string> SourceProperty = RegisterProperty<string>(p => p.Source);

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
            get => ReadProperty(IDProjectProperty);
            private set => LoadProperty(IDProjectProperty, value);
        }

        /// <summary>
        /// Gets the Source
        /// </summary>
        public string Source
        {
            // The string property is stored through LoadProperty like the int ones, so it travels
            // with the command across the data portal.
            get => ReadProperty(SourceProperty);
            private set => LoadProperty(SourceProperty, value);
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
        /// Selects the IDTicket by Source
        /// </summary>
        /// <param name="source">The Source</param>
        /// <param name="idTicketType">The IDTicketType</param>
        /// <param name="idProject">The IDProject</param>
        /// <returns>The IDTicket</returns>
        public static int Execute(string source, int idTicketType, int idProject)
        {
            // Source is passed through unchanged; null or empty text is not checked here and is
            // handled only by whatever the procedure does with it.
            var cmd = new TicketIDBySourceSelect(source, idTicketType, idProject);

            // Execute locally on server
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            // Execute in DataPortal
            else
                cmd = DataPortal.Execute(cmd);

            // On the local path, Execute has already written IDTicket into cmd itself.
            return cmd.IDTicket;
        }

        /// <summary>
        /// Selects the IDTicket by Source
        /// </summary>
        /// <param name="source">The Source</param>
        /// <param name="idTicketType">The IDTicketType</param>
        /// <param name="idProject">The IDProject</param>
        /// <returns>The IDTicket</returns>
        public static async Task<int> ExecuteAsync(string source, int idTicketType, int idProject)
            => (await DataPortal.ExecuteAsync(new TicketIDBySourceSelect(source, idTicketType, idProject))).IDTicket;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="TicketIDBySourceSelect"/>
        /// </summary>
        /// <param name="source">The Source</param>
        /// <param name="idTicketType">The IDTicketType</param>
        /// <param name="idProject">The IDProject</param>
        private TicketIDBySourceSelect(string source, int idTicketType, int idProject)
        {
            // IDTicket is left at its default here and is assigned only after the procedure runs.
            this.Source = source;
            this.IDTicketType = idTicketType;
            this.IDProject = idProject;
        }

        /// <summary>
        /// Initializes a new <see cref="TicketIDBySourceSelect"/>. Necessary for BinaryFormatter serialization!
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        private TicketIDBySourceSelect(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Selects the IDTicket by Source
        /// </summary>
        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            var dm = new DataMap(4)
            {
                { "Source", this.Source },
                { "IDTicketType", this.IDTicketType },
                { "IDProject", this.IDProject },
                { ("IDTicket", typeof(int)), null }
            };
            persister.Execute("pTicketIDBySource_S", dm, -1, false);
            // If the procedure returns a null IDTicket, the unboxing cast throws instead of
            // yielding zero.
            this.IDTicket = (int)dm["IDTicket"];
        }

        /// <summary>
        /// Selects the IDTicket by Source
        /// </summary>
        protected override void DataPortalExecute()
        {
            // DataPortalExecute delegates to the same private Execute that the server shortcut
            // calls directly.
            this.Execute();
        }

        #endregion
    }
}
