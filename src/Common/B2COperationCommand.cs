using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Rutina přes kterou je možné načíst operaci z B2C API. 
    /// Management dat je pak provádět mimo tuto rutinu.
    /// </summary>
    [Serializable]
    public sealed class B2COperationCommand<T> : CommandBase<B2COperationCommand<T>> where T: BRATEREX.B2C.Contracts.Common.Operation
    {
        #region Constructors
        /// <summary>
        /// The constructor is private, so instances are created only through ExecuteAsync or by
        /// deserialisation.
        /// </summary>
        private B2COperationCommand(int idOperation, string b2bPartnerCode, string shop)
        {
            this.IDOperation = idOperation;
            this.B2BPartnerCode = b2bPartnerCode;
            this.Shop = shop;
        }
        /// <summary>
        /// This constructor is needed to deserialise the command when it crosses the data portal,
        /// because the class is [Serializable].
        /// </summary>
        private B2COperationCommand(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        #region Properties

        /// <summary>
        /// Read only vlastnost, může se jen předat při instanciaci objektu
        /// </summary>
        public int IDOperation
        {
            get { return ReadProperty(IDOperationProperty); }
            private set { LoadProperty(IDOperationProperty, value); }
        }
        
        /// <summary>
        /// Read only vlastnost, může se jen předat při instanciaci objektu
        /// </summary>
        public string B2BPartnerCode
        {
            get { return ReadProperty(B2BPartnerCodeProperty); }
            private set { LoadProperty(B2BPartnerCodeProperty, value); }
        }
        
        /// <summary>
        /// Read only vlastnost, může se jen předat při instanciaci objektu
        /// </summary>
        public string Shop
        {
            get { return ReadProperty(ShopProperty); }
            private set { LoadProperty(ShopProperty, value); }
        }

        /// <summary>
        /// Operation vlastnost, to co je uloženo v této vlastnosti po samotném načtení je návratovou hodnotou
        /// </summary>
        public T Operation
        {
            get { return ReadProperty(OperationProperty); }
            private set { LoadProperty(OperationProperty, value); }
        }

        // Metadata
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDOperationProperty = RegisterProperty<int>(p => p.IDOperation);
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> B2BPartnerCodeProperty = RegisterProperty<string>(p => p.B2BPartnerCode);
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> ShopProperty = RegisterProperty<string>(p => p.Shop);
        private static AvalancheX.Business.FieldManager.IPropertyInfo<T> OperationProperty = RegisterProperty<T>(p => p.Operation);
        #endregion

        #region Static methods

        /// <summary>
        /// Načte Operaci z B2C API
        /// </summary>
        public static async Task<T> ExecuteAsync(int idOperation, string b2bPartnerCode, string shop)
        {
            B2COperationCommand<T> cmd = new B2COperationCommand<T>(idOperation, b2bPartnerCode, shop);

            // On the client the B2C API is called directly. Elsewhere the command goes through the
            // DataPortal, which returns a new instance, so cmd must be reassigned.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                await cmd.ExecuteAsync();
            }
            else
            {
                cmd = await DataPortal.ExecuteAsync(cmd);
            }
            return cmd.Operation;
        }

        #endregion

        #region Rutina kterou volá hostitel
        private void Execute()
        {
            // .Result blocks this thread until the API call completes and wraps any failure in an
            // AggregateException.
            T operation = GetB2CAPIContactClient().GetOperationAsync<T>(this.IDOperation, this.B2BPartnerCode, this.Shop).Result;
            LoadProperty(OperationProperty, operation);
        }

        private async System.Threading.Tasks.Task ExecuteAsync()
        {
            T operation = await GetB2CAPIContactClient().GetOperationAsync<T>(this.IDOperation, this.B2BPartnerCode, this.Shop);
            LoadProperty(OperationProperty, operation);
        }

        private BRATEREX.B2C.API.ContactClient GetB2CAPIContactClient()
        {
            BRATEREX.B2C.API.ContactClient result = new BRATEREX.B2C.API.ContactClient();
            // The API key and the base URL are read from configuration on every call; a new client
            // is built each time.
            result.APIKey = ApplicationContext.ConfigurationManager.GetValue<string>("VECTONB2CAPIKey");
            result.BaseUrl = ApplicationContext.ConfigurationManager.GetValue<string>("VECTONB2CAPIBaseUrl");

            return result;
        }
        #endregion

        #region DataPortal methods
        /// <summary>
        /// Can only be called by server.
        /// </summary>
        protected override void DataPortalExecute()
        {
            // This runs on the data portal host. It uses the blocking Execute because this
            // override is synchronous.
            Execute();
        }
        #endregion
    }
}
