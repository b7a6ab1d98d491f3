/*
 * Builds a read-only list of B2C operations for one document. It finds the ticket linked to the
 * document, asks the B2C sale API for that ticket's order and flattens every task's operations
 * into one collection. On the client the factory methods call Fetch in-process (the async one on a
 * thread-pool task); elsewhere they go through DataPortal, which calls back into Fetch through
 * DataPortalFetch.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BRATEREX.B2C.API;
using VELVITO.Library.Common;

namespace VELVITO.Library.Sale
{
    [Serializable]
    public sealed class OrderOutB2COperationLog : BusinessBase<OrderOutB2COperationLog>
    {
        private static IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>(p => p.IDDoc);
        private static IPropertyInfo<B2COperationInfoCollection> OperationInfoCollectionProperty = RegisterProperty<B2COperationInfoCollection>(p => p.OperationInfoCollection);

        public Int32 IDDoc { get => ReadProperty<Int32>(IDDocProperty); }
        public B2COperationInfoCollection OperationInfoCollection { get => ReadProperty(OperationInfoCollectionProperty); }


        /// <summary>
        /// Unlike the other factories, this one always goes through DataPortal.BeginFetch, whatever
        /// the execution location, and reports the result or error to the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<OrderOutB2COperationLog>> callback, Int32 idDoc)
        {
            DataPortal.BeginFetch<OrderOutB2COperationLog>(new Criteria(idDoc), callback);
        }
        public static OrderOutB2COperationLog Get(Int32 idDoc)
        {
            return Get(new Criteria(idDoc));
        }
        private static OrderOutB2COperationLog Get(Criteria criteria)
        {
            // On the client the object is built and filled here directly, without a data portal
            // round trip.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new OrderOutB2COperationLog();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<OrderOutB2COperationLog>(criteria);
            }
        }
        public static Task<OrderOutB2COperationLog> GetAsync(Int32 idDoc)
        {
            return GetAsync(new Criteria(idDoc));
        }
        private static Task<OrderOutB2COperationLog> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                // Runs the synchronous Fetch on the thread pool, so the caller gets a task as
                // DataPortal.FetchAsync would return.
                return System.Threading.Tasks.Task.Run(() => 
                {
                    var result = new OrderOutB2COperationLog();
                    result.Fetch(criteria);
                    return result;
                });
            }
            else
            {
                return DataPortal.FetchAsync<OrderOutB2COperationLog>(criteria);
            }
        }


        /// <summary>
        /// Carries only the document id to Fetch; it needs the serialization constructor so it can
        /// cross the data portal.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>(p => p.IDDoc);

            public Int32 IDDoc { get => ReadProperty<Int32>(IDDocProperty); private set => LoadProperty(IDDocProperty, value); }


            public Criteria(Int32 idDoc)
            {
                this.IDDoc = idDoc;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }


        private OrderOutB2COperationLog() { }
        private OrderOutB2COperationLog(SerializationInfo info, StreamingContext context) : base(info, context) { }
        private void Fetch(Criteria criteria)
        {
            var b2cSaleClient = GetB2CAPISaleClient();

            // Int32.MinValue is the "no ticket" value throughout: it is the default passed here,
            // and it makes ticket null and skips the API call.
            var idTicket = TicketIDByIDObjectSelect.Execute(criteria.IDDoc, (Int32)ObjectType.Task, Int32.MinValue);
            var ticket = idTicket != Int32.MinValue ? TicketInfo.Get(idTicket) : null;
            var idTicketExternal = ticket?.IDTicketExternal ?? Int32.MinValue;
            // The ticket type sent to the API depends on the GPDMode setting.
            var ticketType = Settings.GPDMode ? "GPD" : "TYRESERVICE";
            // Blocks on the async API call with Result; a ticket without an external id gets no
            // call and a null order.
            var ticketOrder = idTicketExternal != Int32.MinValue ? b2cSaleClient.GetTicketOrderAsync(idTicketExternal, ticketType, String.Empty)?.Result : null;
            // A missing order or task list gives an empty array, so the collection is built from
            // zero operations rather than null.
            var operationList = (ticketOrder?.TaskOrderList?.SelectMany(i => i.OperationList))?.ToArray() ?? Array.Empty<BRATEREX.B2C.Contracts.Common.Operation>();
            var operationInfoCollection = B2COperationInfoCollection.Get(operationList);

            LoadProperty(IDDocProperty, criteria.IDDoc);
            LoadProperty(OperationInfoCollectionProperty, operationInfoCollection);

            // Marks the loaded object as existing rather than new.
            MarkOld();
        }
        /// <summary>
        /// A new client is created on each fetch, with the API key and base URL read from
        /// configuration.
        /// </summary>
        private SaleClient GetB2CAPISaleClient()
        {
            var result = new SaleClient();

            result.APIKey = ApplicationContext.ConfigurationManager.GetValue<String>("VECTONB2CAPIKey");
            result.BaseUrl = ApplicationContext.ConfigurationManager.GetValue<String>("VECTONB2CAPIBaseUrl");

            return result;
        }


        /// <summary>
        /// The cast means the data portal must pass this class's own Criteria.
        /// </summary>
        protected override void DataPortalFetch(Object criteria)
        {
            Fetch((Criteria)criteria);
        }
    }
}
