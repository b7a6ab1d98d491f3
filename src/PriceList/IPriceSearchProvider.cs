/*
 * Looks up role-based prices for a validity date, item type, zone, currency, partner and ordering
 * type, filtered by scope and contact role collections plus denied role and type values.
 */
using System;
using System.Collections.Generic;

namespace VELVITO.Library.PriceList
{
    public interface IPriceSearchProvider
    {
        /// <summary>
        /// Results are keyed by a pair of ints, and a dictionary holds one PriceSearchValueRole per
        /// pair.
        /// </summary>
        Dictionary<Tuple<int,int>,PriceSearchValueRole> SearchByRole(PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, int idPriceListZone, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, Dictionary<int, decimal> priceScopeParams,int idContactPartner, int idOrderingType, int idCurrency);
    }
}
