/*
 * A price-search value with no fields of its own beyond the base ones, created only from a data
 * map through the internal Get.
 */
using AvalancheX.Data;
using System;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceSearchValueType : PriceSearchValue
    {
        #region Business Rules

        protected override void AddBusinessRules()
        {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Internal, so only this assembly can build one; the row map passes straight through to
        /// the base fetch.
        /// </summary>
        internal static PriceSearchValueType Get(DataMap map)
        {
            return new PriceSearchValueType(map);
        }

        #endregion

        #region Constructor

        PriceSearchValueType(DataMap map) : base(map) { }

        PriceSearchValueType() { }

        #endregion

        #region Server-side - partial implementations
        #endregion

        #region Serialization

        PriceSearchValueType(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion
    }
}
