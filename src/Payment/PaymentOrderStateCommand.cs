/*
 * Sets a payment order to a given state in one stored-procedure call, without loading the order
 * itself. Execute runs the command in place when already on the server and otherwise sends it
 * through the DataPortal, which comes back to DataPortalExecute. ExecuteAsync always goes through
 * the DataPortal. The call passes pPaymentOrder_State_U the order ID, the state ID and the ID of
 * the current user.
 */
namespace VELVITO.Library.Payment
{
    using AvalancheX;
    using BRATEREX.Library.Properties;
    using System;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using BRATEREX;
    using AvalancheX.Security;
    using AvalancheX.Validation;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Services;
    using AvalancheX.Transport.Client;
    using AvalancheX.Transport;

    [Serializable]
    public sealed class PaymentOrderStateCommand : CommandBase<PaymentOrderStateCommand>
    {
        #region Business Properties and Methods

        private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder);
        public int IDPaymentOrder
        {
            get => ReadProperty(IDPaymentOrderProperty);
            // Private setters: both IDs are fixed by the constructor and only travel with the
            // command.
            private set => LoadProperty(IDPaymentOrderProperty, value);
        }

        private static IPropertyInfo<int> IDPaymentOrderStateProperty = RegisterProperty<int>(p => p.IDPaymentOrderState);
        public int IDPaymentOrderState
        {
            get => ReadProperty(IDPaymentOrderStateProperty);
            private set => LoadProperty(IDPaymentOrderStateProperty, value);
        }
        #endregion

        #region Factory
        public static void Execute(int idPaymentOrder, int idPaymentOrderState)
        {
            var cmd = new PaymentOrderStateCommand(idPaymentOrder, idPaymentOrderState);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                cmd.Execute();
            }
            else
            {
                DataPortal.Execute(cmd);
            }
        }
        public static Task ExecuteAsync(int idPaymentOrder, int idPaymentOrderState)
            => DataPortal.ExecuteAsync(new PaymentOrderStateCommand(idPaymentOrder, idPaymentOrderState));
        #endregion

        #region Constructors
        /// <summary>
        /// The only constructor that sets values. The factories use it, so no command is built
        /// without both IDs.
        /// </summary>
        private PaymentOrderStateCommand(int idPaymentOrder, int idPaymentOrderState)
        {
            IDPaymentOrder = idPaymentOrder;
            IDPaymentOrderState = idPaymentOrderState;
        }
        private PaymentOrderStateCommand()
        {
            /* Require use of factory methods */
        }
        private PaymentOrderStateCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            /* do nothing - deserialization constructor*/
        }
        #endregion

        #region Data Access

        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            // Capacity 3 matches the three entries. IDUser is read from the identity running the
            // command, not taken from the caller, so callers cannot choose it.
            var map = new DataMap(3)
            {
                {"IDPaymentOrder", IDPaymentOrder},
                {"IDPaymentOrderState", IDPaymentOrderState},
                {"IDUser", ApplicationContext.User.Identity.IDUser}
            };
            persister.Execute("pPaymentOrder_State_U", map);
        }

        /// <summary>
        /// Entry point the DataPortal calls for a command sent from the non-server path of Execute
        /// or from ExecuteAsync.
        /// </summary>
        protected override void DataPortalExecute() => Execute();
        #endregion
    }
}
