/*
 * Runs the persister fetch named pProjectCustomerToken_Close for a project, a customer and a
 * token, and returns the first row it yields as a ProjectCustomerTokenCloseData. The static
 * Execute and ExecuteAsync methods build a private command that holds IDProject, IDCustomer and
 * Token. On the server that command runs its private Execute at once; anywhere else it goes
 * through the data portal, whose server side reaches the same Execute through DataPortalExecute.
 * Execute stores the filled data object in Result, and the caller reads Result from whichever
 * command object it ends up holding.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ProjectCustomerTokenClose : CommandBase<ProjectCustomerTokenClose>
    {
        #region IDProject

        /// <summary>
        /// IDProject property metadata.
        /// </summary>
        static IPropertyInfo<int> IDProjectProperty;

        /// <summary>
        /// Gets or sets IDProject value.
        /// </summary>
        public int IDProject
        {
            get { return ReadProperty(IDProjectProperty); }
            private set { LoadProperty(IDProjectProperty, value); }
        }

        #endregion
        #region IDCustomer

        /// <summary>
        /// IDCustomer property metadata.
        /// </summary>
        static IPropertyInfo<int> IDCustomerProperty;

        /// <summary>
        /// Gets or sets IDCustomer value.
        /// </summary>
        public int IDCustomer
        {
            get { return ReadProperty(IDCustomerProperty); }
            private set { LoadProperty(IDCustomerProperty, value); }
        }

        #endregion
        #region Token

        /// <summary>
        /// Token property metadata.
        /// </summary>
        static IPropertyInfo<string> TokenProperty;

        /// <summary>
        /// Gets or sets Token value.
        /// </summary>
        public string Token
        {
            get { return ReadProperty(TokenProperty); }
            private set { LoadProperty(TokenProperty, value); }
        }

        #endregion
        #region Result

        /// <summary>
        /// Result property metadata.
        /// </summary>
        static IPropertyInfo<ProjectCustomerTokenCloseData> ResultProperty;

        /// <summary>
        /// Gets or sets Result value.
        /// </summary>
        public ProjectCustomerTokenCloseData Result
        {
            get { return ReadProperty(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        #endregion

        /// <summary>
        /// Passes int.MinValue as IDCustomer, so the IDCustomer criterion is still sent, holding
        /// int.MinValue.
        /// </summary>
        public static ProjectCustomerTokenCloseData Execute(int idProject, string token)
        {
            return Execute(idProject, int.MinValue, token);
        }

        public static ProjectCustomerTokenCloseData Execute(int idProject, int idCustomer, string token)
        {
            var cmd = new ProjectCustomerTokenClose(idProject, idCustomer, token);
            // On the server the command runs in place. Otherwise DataPortal.Execute returns a
            // command object and cmd is reassigned to it, because Result must be read from the
            // object the portal hands back rather than from the one built here.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            else
                cmd = AvalancheX.Transport.Client.DataPortal.Execute(cmd);
            return cmd.Result;
        }


        /// <summary>
        /// Async form of the two-argument Execute, again sending int.MinValue as IDCustomer.
        /// </summary>
        public static System.Threading.Tasks.Task<ProjectCustomerTokenCloseData> ExecuteAsync(int idProject, string token)
        {
            return ExecuteAsync(idProject, int.MinValue, token);
        }

        public static async System.Threading.Tasks.Task<ProjectCustomerTokenCloseData> ExecuteAsync(int idProject, int idCustomer, string token)
        {
            var cmd = new ProjectCustomerTokenClose(idProject, idCustomer, token);
            // On the server the synchronous private Execute runs on a thread-pool task through
            // Task.Run; elsewhere the awaited portal result replaces cmd before Result is read.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                await System.Threading.Tasks.Task.Run(cmd.Execute);
            else
                cmd = await AvalancheX.Transport.Client.DataPortal.ExecuteAsync(cmd);
            return cmd.Result;
        }

        #region Constructors

        /// <summary>
        /// Runs once before the type is first used, so all four property fields are set before any
        /// ReadProperty or LoadProperty call relies on them.
        /// </summary>
        static ProjectCustomerTokenClose()
        {
            IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
            TokenProperty = RegisterProperty<string>(p => p.Token);
            ResultProperty = RegisterProperty<ProjectCustomerTokenCloseData>(p => p.Result);
        }

        /// <summary>
        /// Private, so instances come only from the static Execute methods; the three values become
        /// the criteria that Execute sends.
        /// </summary>
        private ProjectCustomerTokenClose(int idProject, int idCustomer, string token)
        {
            IDProject = idProject;
            IDCustomer = idCustomer;
            Token = token;
        }

        #endregion
        #region Serialization

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        private ProjectCustomerTokenClose(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
        #region Method Execution

        private void Execute()
        {
            var result = new ProjectCustomerTokenCloseData();

            // Fetch data.
            var persister = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.IPersister>();
            // The column mappings are built from the data object's registered properties, so a
            // property added there changes the mappings passed to Fetch.
            var nameMaps = result.GetMappings();
            var criteriaMap = new AvalancheX.Data.DataMap
            {
                { "IDProject", IDProject },
                { "IDCustomer", IDCustomer },
                { "Token", Token }
            };
            // Fetch returns an array of row maps. Only maps[0] is applied below, so extra rows are
            // ignored, and zero rows leave result with its unloaded values; Result is still set
            // and is never null.
            var maps = persister.Fetch("pProjectCustomerToken_Close", nameMaps, criteriaMap);

            // Check if data were found.
            if (maps.Length > 0)
                // Set properties.
                result.SetMap(maps[0]);

            LoadProperty(ResultProperty, result);
        }

        /// <summary>
        /// DataPortal calls this method to execute the business functionality of the command object on the server.
        /// </summary>
        protected override void DataPortalExecute()
        {
            // Portal entry point; both the direct server path and the portal path end in the same
            // private Execute.
            Execute();
        }

        #endregion
    }
}
