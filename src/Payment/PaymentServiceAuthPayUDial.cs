/*
 * Loads a Dial list of PayU credential entries selected by a code string. Get and GetAsync fetch
 * in-process when the code already runs on the server; otherwise they go through the DataPortal,
 * so a client never touches the data store directly. GetGetChildMethod hands the base class the
 * function that turns each DataMap row into a PaymentServiceAuthPayUEntry. GetNewEntry creates a
 * blank entry and appends it to the list.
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
    /// PaymentServiceAuthPayU Dial object (editable root list).
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Microsoft.Naming",
    "CA1724:TypeNamesShouldNotMatchNamespaces",
    MessageId = "BRATEREX.Library",
    Justification = "Naming compliant with object model.")]
    public sealed class PaymentServiceAuthPayUDial : AvalancheX.Tools.DialBase<PaymentServiceAuthPayUDial, PaymentServiceAuthPayUEntry>
    {
        #region Overrides

        /// <summary>
        /// The entry is added to this list before it is returned, so the caller receives an item
        /// that the list already tracks.
        /// </summary>
        public override AvalancheX.Tools.IDialEntry GetNewEntry()
        {
            var entry = PaymentServiceAuthPayUEntry.New();
            this.Add(entry);
            return entry;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Get configured Dial (synchronous).
        /// </summary>
        /// <returns>Configured Dial object.</returns>
		public static PaymentServiceAuthPayUDial Get(String code)
        {
            // On the server the list is built and filled directly, which skips a DataPortal round
            // trip.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new PaymentServiceAuthPayUDial();
                obj.Fetch(new Criteria(code));
                return obj;
            }

            // Otherwise the same Criteria, holding only the code, is sent through the DataPortal
            // to run the fetch.
            return DataPortal.Fetch<PaymentServiceAuthPayUDial>(new Criteria(code));
        }

        /// <summary>
        /// Get configured Dial (asynchronous).
        /// </summary>
        /// <returns>Configured Dial object.</returns>
        public static System.Threading.Tasks.Task<PaymentServiceAuthPayUDial> GetAsync(String code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                // Runs the same in-process fetch on the thread pool, so the caller gets a task
                // instead of blocking.
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var obj = new PaymentServiceAuthPayUDial();
                    obj.Fetch(new Criteria(code));
                    return obj;
                });
            }

            // Outside the server the call goes through the DataPortal's asynchronous fetch.
            return DataPortal.FetchAsync<PaymentServiceAuthPayUDial>(new Criteria(code));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiate using factory.
        /// </summary>
        private PaymentServiceAuthPayUDial() { /* Require use of factory methods */ }

        #endregion

        #region Serialization

        #region ISerializable Members

        /// <summary>
        /// Used by serialization to create an instance of the type.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        private PaymentServiceAuthPayUDial(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {

        }

        #endregion

        #endregion

        /// <summary>
        /// Returns PaymentServiceAuthPayUEntry.Get as the converter from one DataMap row to one
        /// entry.
        /// </summary>
        protected override Func<AvalancheX.Data.DataMap, PaymentServiceAuthPayUEntry> GetGetChildMethod() { return PaymentServiceAuthPayUEntry.Get; }
    }
    #endregion
}
