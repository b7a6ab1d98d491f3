/*
 * Loads the list of price list value types that belong to the signed-in user's owner, as dial
 * entries. Callers use the static Get or GetAsync factories; Get(code) runs the fetch in-process
 * on the server and goes through DataPortal elsewhere. Each row is turned into a child through
 * PriceListValueType.Get.
 */
using System;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Transport.Client;
using System.Runtime.Serialization;
using AvalancheX.Tools;
using System.Threading.Tasks;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceListValueTypeCollection : DialBase<PriceListValueTypeCollection, PriceListValueType>
    {
        #region Factory methods

        /// <summary>
        /// Asynchronous fetch with no criteria; the result is delivered to callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PriceListValueTypeCollection>> callback)
        {
            DataPortal.BeginFetch<PriceListValueTypeCollection>(callback);
        }

        public static PriceListValueTypeCollection Get(string code)
        {
            // When already running on the server, the data portal round trip is skipped and the
            // new instance is fetched directly.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new PriceListValueTypeCollection();
                dial.Fetch(new Criteria(code));

                return dial;
            }
            else
                return DataPortal.Fetch<PriceListValueTypeCollection>(new Criteria(code));
        }

        public static Task<PriceListValueTypeCollection> GetAsync(string code)
        {
            // The code criteria is passed along, but DataPortalFetch below does not read its
            // argument and loads by owner.
            return DataPortal.FetchAsync<PriceListValueTypeCollection>(new Criteria(code));
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        private PriceListValueTypeCollection()
        {
            /* require use of factory method */
        }

        private PriceListValueTypeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            /* used by async server code for returning results */
        }
        #endregion

        #region Dial methods overloads

        protected override Func<DataMap, PriceListValueType> GetGetChildMethod()
        {
            // Tells the base class how to build each child from a DataMap row.
            return PriceListValueType.Get;
        }
        #endregion

        #region Server DataPortal

        /// <summary>
        /// Reads the value types of the signed-in user's owner.
        /// </summary>
        private void Fetch()
        {
            // The DataMap holds a single parameter, IDOwner, set from the signed-in user's
            // identity, so only that owner's value types are read through pPriceListValueType_S.
            var parameters = new DataMap(1);
            parameters.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
            Fetch("pPriceListValueType_S", parameters, PriceListValueType.Get);
        }

        /// <summary>
        /// Loads a PriceListValueTypeCollection.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch();
        }
        #endregion
    }
}
