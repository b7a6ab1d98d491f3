/*
 * Builds a list of B2COperationInfo items from either a flat operation array or an array of task
 * links. Construction goes only through the two Get factories, each of which calls the matching
 * Fetch.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using AvalancheX;

namespace VELVITO.Library.Common
{
    [Serializable()]
    public sealed class B2COperationInfoCollection : BusinessListBase<B2COperationInfoCollection, B2COperationInfo>
    {
        #region Factory Methods

        public static B2COperationInfoCollection Get(BRATEREX.B2C.Contracts.Common.Operation[] source)
        {
            var result = new B2COperationInfoCollection();
            result.Fetch(source);
            return result;
        }

        public static B2COperationInfoCollection Get(BRATEREX.B2C.Contracts.Common.TaskLink[] source)
        {
            var result = new B2COperationInfoCollection();
            result.Fetch(source);
            return result;
        }

        #endregion

        #region Constructor

        private B2COperationInfoCollection() { }

        private B2COperationInfoCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        private void Fetch(BRATEREX.B2C.Contracts.Common.Operation[] source)
        {
            // The adds happen inside a CollectionChangedBatch scope opened with false. The source
            // array must not be null, and an empty array yields an empty list.
            using (CollectionChangedBatch(false))
            {
                foreach (BRATEREX.B2C.Contracts.Common.Operation item in source)
                {
                    // No task link is passed here, so every item gets an empty TicketSource.
                    base.Add(B2COperationInfo.Get(item, null));
                }
            }
        }

        private void Fetch(BRATEREX.B2C.Contracts.Common.TaskLink[] source)
        {
            using (CollectionChangedBatch(false))
            {
                foreach (BRATEREX.B2C.Contracts.Common.TaskLink taskLink in source)
                {
                    // Links are flattened in order: a link with three operations adds three items,
                    // each sharing that link's ticket source. OperationList must not be null.
                    foreach (BRATEREX.B2C.Contracts.Common.Operation item in taskLink.OperationList)
                    {
                        base.Add(B2COperationInfo.Get(item, taskLink));
                    }
                }
            }
        }

        #endregion
    }
}
