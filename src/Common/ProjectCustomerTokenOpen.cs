/*
 * Runs the persister command pProjectCustomerToken_Open for a project and a customer and returns
 * the token string it writes back. The static Execute overloads build a private command that holds
 * IDProject, IDCustomer, Token and ExpirationTime. On the server the private Execute runs at once;
 * elsewhere the data portal runs it through DataPortalExecute and returns the command. Execute
 * sends Token as an output mapping, then copies the value found under Token after the call into
 * the Token property, which the factory returns.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ProjectCustomerTokenOpen : CommandBase<ProjectCustomerTokenOpen>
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
            // Token is both the input and the result: the constructor sets the value sent in, and
            // Execute overwrites it with the value written back.
            private set { LoadProperty(TokenProperty, value); }
        }

        #endregion
        #region ExpirationTime

        /// <summary>
        /// ExpirationTime property metadata.
        /// </summary>
        static IPropertyInfo<DateTime> ExpirationTimeProperty;

        /// <summary>
        /// Gets or sets ExpirationTime value.
        /// </summary>
        public DateTime ExpirationTime
        {
            get { return ReadProperty(ExpirationTimeProperty); }
            private set { LoadProperty(ExpirationTimeProperty, value); }
        }

        #endregion

        /// <summary>
        /// Sends string.Empty as Token and DateTime.MinValue as ExpirationTime.
        /// </summary>
        public static string Execute(int idProject, int idCustomer)
        {
            return Execute(idProject, idCustomer, string.Empty, DateTime.MinValue);
        }

        /// <summary>
        /// Uses the given expiration; Token still starts as string.Empty.
        /// </summary>
        public static string Execute(int idProject, int idCustomer, DateTime expirationTime)
        {
            return Execute(idProject, idCustomer, string.Empty, expirationTime);
        }

        public static string Execute(int idProject, int idCustomer, string token, DateTime expirationTime)
        {
            var cmd = new ProjectCustomerTokenOpen(idProject, idCustomer, token, expirationTime);
            // cmd is replaced by the object the portal returns, so the Token returned below comes
            // from the executed command.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                cmd.Execute();
            else
                cmd = AvalancheX.Transport.Client.DataPortal.Execute(cmd);
            return cmd.Token;
        }

        #region Constructors

        /// <summary>
        /// Runs once before first use, so all four property fields exist before the constructor's
        /// setters call LoadProperty.
        /// </summary>
        static ProjectCustomerTokenOpen()
        {
            IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
            TokenProperty = RegisterProperty<string>(p => p.Token);
            ExpirationTimeProperty = RegisterProperty<DateTime>(p => p.ExpirationTime);
        }

        private ProjectCustomerTokenOpen(int idProject, int idCustomer, string token, DateTime expirationTime)
        {
            IDProject = idProject;
            IDCustomer = idCustomer;
            Token = token;
            ExpirationTime = expirationTime;
        }

        #endregion
        #region Serialization

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        private ProjectCustomerTokenOpen(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
        #region Method Execution

        private void Execute()
        {
            var persister = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.IPersister>();
            var criteriaMap = new AvalancheX.Data.DataMap
            {
                { "IDProject", IDProject },
                { "IDCustomer", IDCustomer }
            };
            // Unlike the plain string keys above, Token is added with an OutputMapping key built
            // from typeof(string) and 50, so the persister can write a value back under that
            // entry; the current Token is the value sent in.
            criteriaMap.Add(("Token", (AvalancheX.Data.OutputMapping)(typeof(string), 50)), Token);
            criteriaMap.Add("ExpirationTime", ExpirationTime);

            // The written-back value appears in criteriaMap only after this call, so Token has to
            // be read afterwards, as on the next line.
            persister.Execute("pProjectCustomerToken_Open", criteriaMap);
            // Read back by the plain name Token. The cast throws InvalidCastException if the entry
            // holds a non-string object, and a null entry leaves Token null.
            Token = (string)criteriaMap["Token"];
        }

        /// <summary>
        /// DataPortal calls this method to execute the business functionality of the command object on the server.
        /// </summary>
        protected override void DataPortalExecute()
        {
            // Portal entry point; it ends in the same Execute that the server path calls directly.
            Execute();
        }

        #endregion
    }
}
