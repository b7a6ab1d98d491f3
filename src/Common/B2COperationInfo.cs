/*
 * Wraps one operation record from the B2C contracts as a business object whose scalar fields are
 * copied once by Fetch, which runs only through the static Get factory. The optional task link
 * supplies only the ticket source. The full Operation detail is not copied at fetch time. Instead,
 * the Operation getter starts an asynchronous load on first demand and picks the command's
 * contract type from OperationTypeCode, so IDOperation and OperationTypeCode must already be
 * loaded before that getter is read.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business.FieldManager;

using BRATEREX.B2C.Contracts;
using BRATEREX.B2C.Contracts.Common;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Every property has a getter only; values enter through LoadProperty in Fetch, so nothing can
    /// be changed through the public members.
    /// </summary>
    [Serializable()]
    public sealed class B2COperationInfo : BusinessBase<B2COperationInfo>
    {
        #region Property

        private static IPropertyInfo<Int32> IDOperationProperty = RegisterProperty<Int32>(p => p.IDOperation);
        public Int32 IDOperation
        {
            get { return ReadProperty(IDOperationProperty); }
        }

        /// <summary>
        /// The second argument is a display name taken from the resources; IDOperation and
        /// Operation are registered without one.
        /// </summary>
        private static IPropertyInfo<String> OperationTypeCodeProperty = RegisterProperty<String>(p => p.OperationTypeCode, BRATEREX.Library.Properties.Resources.Operation_IDOperationType);
        public String OperationTypeCode
        {
            get { return ReadProperty(OperationTypeCodeProperty); }
        }

        private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, BRATEREX.Library.Properties.Resources.Operation_CreateTime);
        public DateTime CreateTime
        {
            get
            {
                return ReadProperty(CreateTimeProperty);
            }
        }

        private static IPropertyInfo<String> DescriptionProperty = RegisterProperty<String>(p => p.Description, BRATEREX.Library.Properties.Resources.Operation_Description);
        public String Description
        {
            get { return ReadProperty(DescriptionProperty); }
        }

        private static IPropertyInfo<Int32> IDStateProperty = RegisterProperty<Int32>(p => p.IDState, BRATEREX.Library.Properties.Resources.Operation_IDState);
        public Int32 IDState
        {
            get { return ReadProperty(IDStateProperty); }
        }

        private static IPropertyInfo<String> StateDescriptionProperty = RegisterProperty<String>(p => p.StateDescription, BRATEREX.Library.Properties.Resources.Operation_StateDescription);
        public String StateDescription
        {
            get { return ReadProperty(StateDescriptionProperty); }
        }

        private static IPropertyInfo<String> TicketSourceProperty = RegisterProperty<String>(c => c.TicketSource, BRATEREX.Library.Properties.Resources.Ticket_Source);
        public String TicketSource
        {
            get { return ReadProperty(TicketSourceProperty); }
        }

        private static IPropertyInfo<BRATEREX.B2C.Contracts.Common.Operation> OperationProperty = RegisterProperty<BRATEREX.B2C.Contracts.Common.Operation>(p => p.Operation);
        public BRATEREX.B2C.Contracts.Common.Operation Operation
        {
            get
            {
                // A command is started only when ShouldLoadPropertyAsync returns true, so reads
                // that follow a started load do not fire further commands.
                if (ShouldLoadPropertyAsync(OperationProperty))
                {
                	// The partner code passed to every command depends only on Settings.GPDMode,
                	// and the shop argument is the same empty string in all three branches.
                	String b2bPartnerCode = Settings.GPDMode ? "GPD" : "TYRESERVICE";
                    String shop = String.Empty;
                    // Email and SMS operations load their derived contract type through
                    // LoadBasePropertyAsync; any other code, including a null one, falls to the
                    // default branch and loads the base Operation type.
                    switch (OperationTypeCode)
                    {
                        case "EMAIL.SEND":
                            LoadBasePropertyAsync(OperationProperty, () => B2COperationCommand<BRATEREX.B2C.Contracts.Common.OperationEMail>.ExecuteAsync(IDOperation, b2bPartnerCode, shop));
                            break;
                        case "SMS.SEND":
                            LoadBasePropertyAsync(OperationProperty, () => B2COperationCommand<BRATEREX.B2C.Contracts.Common.OperationSMS>.ExecuteAsync(IDOperation, b2bPartnerCode, shop));
                            break;
                        default:
                            LoadPropertyAsync(OperationProperty, () => B2COperationCommand<BRATEREX.B2C.Contracts.Common.Operation>.ExecuteAsync(IDOperation, b2bPartnerCode, shop));
                            break;
                    }
                }
                // The getter does not wait for a load it may have just started; it returns
                // whatever value the property holds at this moment.
                return ReadProperty(OperationProperty);
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// This is the only way to build an instance from outside the class; taskLink may be null.
        /// </summary>
        public static B2COperationInfo Get(BRATEREX.B2C.Contracts.Common.Operation source, BRATEREX.B2C.Contracts.Common.TaskLink taskLink)
        {
            var result = new B2COperationInfo();
            result.Fetch(source, taskLink);
            return result;
        }

        #endregion

        #region Constructor

        private B2COperationInfo() { }

        /// <summary>
        /// Used when the object is deserialized.
        /// </summary>
        private B2COperationInfo(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        private void Fetch(BRATEREX.B2C.Contracts.Common.Operation source, BRATEREX.B2C.Contracts.Common.TaskLink taskLink)
        {
            LoadProperty(IDOperationProperty, source.IDOperation);
            LoadProperty(OperationTypeCodeProperty, source.OperationTypeCode);
            LoadProperty(CreateTimeProperty, source.CreateTime);
            LoadProperty(DescriptionProperty, source.Description);
            LoadProperty(IDStateProperty, source.IDState);
            LoadProperty(StateDescriptionProperty, source.StateDescription);
            // A missing task link and a null ticket source both store an empty string, so
            // TicketSource is not null after Fetch.
            LoadProperty(TicketSourceProperty, taskLink == null || taskLink.TicketSource == null ? String.Empty : taskLink.TicketSource);

            // Called after all fields are loaded, so the object is flagged as existing data rather
            // than new.
            MarkOld();
        }

        #endregion
    }
}
