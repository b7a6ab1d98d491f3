/*
 * Gives PriceSearchValue an empty rule set; both derived values override it again.
 */
using System;
using AvalancheX.Data;

namespace VELVITO.Library.PriceList
{
    public abstract partial class PriceSearchValue : PriceSearchBase
    {
        #region Business Rules

        protected override void AddBusinessRules()
        { }

        #endregion
    }
}
