/*
 * Loads a Dial list of PaymentServiceEntry items for a given code. The synchronous and
 * asynchronous factories choose between a direct fetch when the code runs on the server and a
 * DataPortal fetch elsewhere, and both paths use the same Criteria built from the code. The base
 * class turns each row into an entry through the function that GetGetChildMethod returns.
 * GetNewEntry creates a new entry and adds it to the list.
 */
#region using statements
using System;
using AvalancheX;
using AvalancheX.Transport.Client;
using BRATEREX.Library.Properties;
#endregion

namespace VELVITO.Library.Payment
{
    #region Dial

    /// <summary>
    /// PaymentService Dial object (editable root list).
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Microsoft.Naming",
    "CA1724:TypeNamesShouldNotMatchNamespaces",
    MessageId = "BRATEREX.Library",
    Justification = "Naming compliant with object model.")]
    public sealed class PaymentServiceDial : AvalancheX.Tools.DialBase<PaymentServiceDial, PaymentServiceEntry>
    {
        #region Overrides

        /// <summary>
        /// Adds the new entry to this list before handing it out, so the list owns every entry that
        /// this method creates.
        /// </summary>
        public override AvalancheX.Tools.IDialEntry GetNewEntry()
        {
            var entry = PaymentServiceEntry.New();
            this.Add(entry);
            return entry;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Get configured Dial (synchronous).
        /// </summary>
        /// <returns>Configured Dial object.</returns>
		public static PaymentServiceDial Get(String code)
        {
            // When the code runs on the server, the list is filled in-process without going
            // through the DataPortal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new PaymentServiceDial();
                obj.Fetch(new Criteria(code));
                return obj;
            }

            // Clients fetch through the DataPortal with a Criteria that carries only the code.
            return DataPortal.Fetch<PaymentServiceDial>(new Criteria(code));
        }

        /// <summary>
        /// Get configured Dial (asynchronous).
        /// </summary>
        /// <returns>Configured Dial object.</returns>
        public static System.Threading.Tasks.Task<PaymentServiceDial> GetAsync(String code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                // Wraps the direct server-side fetch in Task.Run to match the task-returning
                // contract of the client path.
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var obj = new PaymentServiceDial();
                    obj.Fetch(new Criteria(code));
                    return obj;
                });
            }

            // Outside the server, the DataPortal's asynchronous fetch performs the same load.
            return DataPortal.FetchAsync<PaymentServiceDial>(new Criteria(code));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiate using factory.
        /// </summary>
        private PaymentServiceDial() { /* Require use of factory methods */ }

        #endregion

        #region Serialization

        #region ISerializable Members

        /// <summary>
        /// Used by serialization to create an instance of the type.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        private PaymentServiceDial(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {

        }

        #endregion

        #endregion

        /// <summary>
        /// Returns PaymentServiceEntry.Get as the function that turns one DataMap row into one list
        /// entry.
        /// </summary>
        protected override Func<AvalancheX.Data.DataMap, PaymentServiceEntry> GetGetChildMethod() { return PaymentServiceEntry.Get; }
    }
    #endregion
}
