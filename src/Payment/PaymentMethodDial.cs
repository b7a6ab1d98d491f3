/*
 * Loads the payment methods for a given code as a list of PaymentMethodEntry items. Get and
 * GetAsync pick how the load runs from ApplicationContext.ExecutionLocation: on the server they
 * build the dial and call Fetch directly, and elsewhere they go through DataPortal with the same
 * Criteria. The base class turns each fetched DataMap into an entry through the factory that
 * GetGetChildMethod returns. New entries come only from GetNewEntry, which adds them to this list.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace VELVITO.Library.Payment {
    [Serializable]
    public sealed class PaymentMethodDial : DialBase<PaymentMethodDial, PaymentMethodEntry> {

        /// <summary>
        /// Builds a blank entry and adds it to this dial before returning it, so the caller gets an
        /// entry that is already part of the list.
        /// </summary>
        public override IDialEntry GetNewEntry() {
            PaymentMethodEntry paymentMethodEntry = PaymentMethodEntry.New();
            Add(paymentMethodEntry);

            return paymentMethodEntry;
        }

        #region Factory Methods

        /// <summary>
        /// On the server the dial is built and filled in place; anywhere else the same Criteria
        /// goes to DataPortal.Fetch.
        /// </summary>
        public static PaymentMethodDial Get(string code) {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                PaymentMethodDial paymentMethodDial = new PaymentMethodDial();
                paymentMethodDial.Fetch(new Criteria(code));
                return paymentMethodDial;
            } else {
                return DataPortal.Fetch<PaymentMethodDial>(new Criteria(code));
            }
        }

        /// <summary>
        /// Same branching as Get, but the server path runs the synchronous Fetch on a thread-pool
        /// thread through Task.Run, so an exception from Fetch reaches the caller through the
        /// returned task.
        /// </summary>
        public static Task<PaymentMethodDial> GetAsync(string code) {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                return Task.Run<PaymentMethodDial>(() => {
                    PaymentMethodDial paymentMethodDial = new PaymentMethodDial();
                    paymentMethodDial.Fetch(new Criteria(code));
                    return paymentMethodDial;
                });
            } else {
                return DataPortal.FetchAsync<PaymentMethodDial>(new Criteria(code));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from Get, GetAsync or deserialization.
        /// </summary>
        private PaymentMethodDial(){
        }

        /// <summary>
        /// Deserialization constructor for the [Serializable] type; it passes the stream to the
        /// base class.
        /// </summary>
        private PaymentMethodDial(SerializationInfo info, StreamingContext context) : base(info, context){
        }

        #endregion

        /// <summary>
        /// Returns the method group PaymentMethodEntry.Get as the delegate that turns one DataMap
        /// into one entry.
        /// </summary>
        protected override Func<DataMap, PaymentMethodEntry> GetGetChildMethod() {
            return PaymentMethodEntry.Get;
        }
    }
}
