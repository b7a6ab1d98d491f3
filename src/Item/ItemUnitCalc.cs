using System;
using System.Collections.Generic;
using System.Linq;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Methods for solving unit calculate tasks
    /// </summary>
    public sealed class ItemUnitCalc
    {
        #region ConvertUnit
        /// <summary>
        /// Convert amount from one a other unit
        /// </summary>
        /// <param name="itemUnitIDData">Unit data for recalc</param>
        /// <param name="itemUnitID">Unit conversion ratio</param>
        /// <returns>Recalc amount</returns>
        private static decimal ConvertUnit(ItemUnitIDData itemUnitIDData, ItemUnitID itemUnitID)
        {
            // Converts through each unit's ratio AmountTo/AmountFrom, then rounds up to the
            // target's indivisible amount. Example: 5 with from-ratio 1/1 and to-ratio 12/1 gives
            // 5/12, which rounds up to 1 with an indivisible amount of 1.
            decimal result = Common.PriceRoundDial.Ceiling(itemUnitIDData.AmountFrom *
                (itemUnitID.UnitFromAmountTo / itemUnitID.UnitFromAmountFrom) /
                (itemUnitID.UnitToAmountTo / itemUnitID.UnitToAmountFrom), itemUnitID.UnitToIndivisibleAmount);

            // The source amount is rebuilt from the rounded result and rounded up to the source's
            // indivisible amount, so the caller sees what the result really covers (1
            // back-converted gives 12, not 5).
            itemUnitIDData.AmountFrom = Common.PriceRoundDial.Ceiling(result *
                (itemUnitID.UnitToAmountTo / itemUnitID.UnitToAmountFrom) /
                (itemUnitID.UnitFromAmountTo / itemUnitID.UnitFromAmountFrom), itemUnitID.UnitFromIndivisibleAmount);

            return result;
        }

        /// <summary>
        /// Convert amount from one a other unit
        /// </summary>
        /// <param name="itemUnitIDData">Unit data for recalc</param>
        /// <param name="idUnitRoleFrom">UnitRole ID</param>
        /// <param name="idUnitRoleTo">UnitRole ID</param>
        /// <returns>Recalc amount
        /// </returns>
        public static decimal ConvertUnit(ItemUnitIDData itemUnitIDData, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            // This overload always returns AmountFrom when no ratio is found, so the indexer never
            // misses the key.
            return ConvertUnit(new List<ItemUnitIDData>() { itemUnitIDData }, idUnitRoleFrom, idUnitRoleTo, true)[itemUnitIDData.IDItem];
        }

        /// <summary>
        /// Convert amount from one a other unit
        /// </summary>
        /// <param name="itemUnitIDDataList">Unit data list for recalc</param>
        /// <param name="idUnitRoleFrom">UnitRole ID</param>
        /// <param name="idUnitRoleTo">UnitRole ID</param>
        /// <param name="returnAmountFromIfNull">Retrieve amount without conversion when conversion ratio is null</param>
        /// <returns>
        /// Collection
        ///  Key   IDItem
        ///  Value Recalc amount
        /// </returns>
        public static Dictionary<int, decimal> ConvertUnit(List<ItemUnitIDData> itemUnitIDDataList, int idUnitRoleFrom = int.MinValue,
            int idUnitRoleTo = int.MinValue, bool returnAmountFromIfNull = false)
        {
            // Each side needs either a unit id on every entry or a role for the whole list.
            if (itemUnitIDDataList.Any(i => i.IDUnitFrom.Equals(int.MinValue)) && idUnitRoleFrom.Equals(int.MinValue))
            {
                throw new ArgumentNullException("IDUnitFrom or IDUnitRoleFrom must be specified in whole list.");
            }

            if (itemUnitIDDataList.Any(i => i.IDUnitTo.Equals(int.MinValue)) && idUnitRoleTo.Equals(int.MinValue))
            {
                throw new ArgumentNullException("IDUnitTo or IDUnitRoleTo must be specified in whole list.");
            }

            /*When UnitRole is the same*/
            if (!idUnitRoleFrom.Equals(int.MinValue) && idUnitRoleFrom.Equals(idUnitRoleTo))
            {
                // ToDictionary throws on a duplicate IDItem, so each item may appear only once in
                // the list.
                return itemUnitIDDataList.ToDictionary(p => p.IDItem, l => l.AmountFrom);
            }

            /*When Unit is the same*/
            Dictionary<int, decimal> result = itemUnitIDDataList.Where(p => !p.IDUnitFrom.Equals(int.MinValue) &&
                p.IDUnitFrom.Equals(p.IDUnitTo)).ToDictionary(p => p.IDItem, l => l.AmountFrom);

            /*Collection remains for services*/
            List<ItemUnitIDData> dataForService = itemUnitIDDataList.Where(p => p.IDUnitFrom.Equals(int.MinValue) ||
                !p.IDUnitFrom.Equals(p.IDUnitTo)).ToList();

            // Only entries with an unset source unit or with different units reach the service;
            // the Add calls below throw if an item id is already a key.
            if (dataForService.Count > 0)
            {
                ItemUnitIDCollection itemUnitIDResults = ItemUnitIDCollection.Get(dataForService, idUnitRoleFrom,
                idUnitRoleTo);
                foreach (ItemUnitIDData itemUnitIDData in dataForService)
                {
                    int idItem = itemUnitIDData.IDItem;
                    // Only the first result for the item id is used.
                    ItemUnitID itemUnitID = itemUnitIDResults.FirstOrDefault(u => u.IDItem.Equals(idItem));

                    // With no ratio the item is left out of the result unless
                    // returnAmountFromIfNull is set.
                    if (itemUnitID != null)
                    {
                        result.Add(idItem, ConvertUnit(itemUnitIDData, itemUnitID));
                    }
                    else if (returnAmountFromIfNull)
                    {
                        result.Add(idItem, itemUnitIDData.AmountFrom);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Convert amount from one a other unit
        /// For multiple call see method: ConvertUnit(List&lt;ItemUnitIDData&gt; itemUnitIDDataList, int idUnitRoleFrom, int idUnitRoleTo)
        /// </summary>
        /// <param name="idItem">Item ID</param>
        /// <param name="amountFrom">Amount to convert</param>
        /// <param name="idUnitFrom">Unit ID</param>
        /// <param name="idUnitTo">Unit ID</param>
        /// <param name="idUnitRoleFrom">UnitRole ID</param>
        /// <param name="idUnitRoleTo">UnitRole ID</param>
        /// <returns>Recalc amount</returns>
        public static decimal ConvertUnit(int idItem, ref decimal amountFrom, int idUnitFrom = int.MinValue,
            int idUnitTo = int.MinValue, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            ItemUnitIDData itemUnitIDData = new ItemUnitIDData(idItem, amountFrom, idUnitFrom, idUnitTo);
            decimal result = ConvertUnit(itemUnitIDData, idUnitRoleFrom, idUnitRoleTo);
            // The caller's amount is replaced by the rounded-up source amount that the result
            // corresponds to.
            amountFrom = itemUnitIDData.AmountFrom;
            return result;
        }
        #endregion
    }
}
