using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// ItemBarCodeExists (delegated command).
    /// Used for validating exists entered item bar code for other items.
    /// </summary>
    [Serializable]
    public sealed class ItemBarCodeExists : AvalancheX.CommandBase<ItemBarCodeExists>
    {
        #region Business Methods

        /// <summary>
        /// When overridden in a derived class, contains the code you wish to run when the command is executed on the server.
        /// </summary>
        protected override void DataPortalExecute()
        {
            // Parameters are matched by name in pItemBarCode_Exists. "Result" is declared as an
            // int output with no input value, so the procedure is what fills it.
            var map = new DataMap { 
                { "IDItem", IDItem }, 
                { "Value", Value }, 
                { "IDCatalog", IDCatalog }, 
                { ("Result", typeof(int)), null } };

            var persister = ServiceProvider.GetService<IPersister>();
            // The check runs where the data portal executes the command, and the persister is
            // resolved from the service provider for each execution.
            persister.Execute("pItemBarCode_Exists", map);

            // This can be read only after Execute returns, because the output parameter is
            // populated by that call.
            Result = (int)map["Result"] == 1;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Determines whether this instance can execute the command.
        /// </summary>
        /// <returns></returns>
        public static bool CanExecuteCommand() { return true; }

        /// <summary>
        /// Execute the command against the server.
        /// </summary>
        /// <param name="idItem">IDItem.</param>
        /// <param name="value">BarCode value.</param>
        /// <param name="idCatalog">IDCatalog.</param>
        /// <returns>Result of the check.</returns>
        public static RuleResult Execute(int idItem, string value, int idCatalog)
        {
            // Both null and empty are rejected, so the procedure never receives a blank barcode.
            // Either case is reported as ArgumentNullException.
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value");

            // The command goes through the data portal. The properties loaded in the constructor
            // are the state it carries, and Result is read from the returned instance, not from
            // the one created here.
            return DataPortal.Execute<ItemBarCodeExists>(new ItemBarCodeExists(idItem, value, idCatalog)).Result;
        }

        /// <summary>
        /// Execute the command against the server asynchronously.
        /// </summary>
        /// <param name="idItem">IDItem.</param>
        /// <param name="value">BarCode value.</param>
        /// <param name="idCatalog">IDCatalog.</param>
        /// <returns>A task to await the result.</returns>
        public static async Task<RuleResult> ExecuteAsync(int idItem, string value, int idCatalog)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value");

            // This is the same contract as Execute: the value is checked before any portal call,
            // and Result comes from the instance the portal returns.
            return (await DataPortal.ExecuteAsync<ItemBarCodeExists>(new ItemBarCodeExists(idItem, value, idCatalog))).Result;
        }

        /// <summary>
        /// Private constructor so object can only be created through the factory methods.
        /// </summary>
        /// <param name="idItem">IDItem.</param>
        /// <param name="value">BarCode value.</param>
        /// <param name="idCatalog">IDCatalog.</param>
        private ItemBarCodeExists(int idItem, string value, int idCatalog)
        {
            // The setters use LoadProperty, so these values bypass rules and dirty tracking. The
            // command only carries them.
            IDItem = idItem;
            Value = value;
            IDCatalog = idCatalog;
        }

        #endregion

        #region Fields and Properties

        #region IDItem

        /// <summary>
        /// Metadata for the IDItem property.
        /// </summary>
        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

        /// <summary>
        /// Gets IDItem.
        /// </summary>
        public int IDItem
        {
            get { return ReadProperty<int>(IDItemProperty); }
            private set { LoadProperty(IDItemProperty, value); }
        }

        #endregion

        #region Value

        /// <summary>
        /// Metadata for the Value property.
        /// </summary>
        private static IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);

        /// <summary>
        /// Gets BarCode value.
        /// </summary>
        public string Value
        {
            get { return ReadProperty<string>(ValueProperty); }
            private set { LoadProperty(ValueProperty, value); }
        }

        #endregion

        #region IDCatalog

        /// <summary>
        /// Metadata for the IDCatalog property.
        /// </summary>
        private static IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);

        /// <summary>
        /// Gets IDCatalog.
        /// </summary>
        public int IDCatalog
        {
            get { return ReadProperty<int>(IDCatalogProperty); }
            private set { LoadProperty(IDCatalogProperty, value); }
        }

        #endregion

        #region Result

        /// <summary>
        /// Metadata for the Result property.
        /// </summary>
        private static IPropertyInfo<bool> ResultProperty = RegisterProperty<bool>(p => p.Result);

        /// <summary>
        /// Gets Result.
        /// </summary>
        public bool Result
        {
            get { return ReadProperty<bool>(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless private constructor.
        /// </summary>
        private ItemBarCodeExists()
        {
        }

        /// <summary>
        /// Private constructor used for serialization of the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        private ItemBarCodeExists(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
