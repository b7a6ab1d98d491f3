/*
 * Carries one item-unit request of an item id, an amount and two unit ids, where int.MinValue
 * means that unit id was not given.
 */
namespace VELVITO.Library.Item
{
    public sealed class ItemUnitIDData
    {
        public int IDItem { get; set; }

        public decimal AmountFrom { get; set; }

        public int IDUnitFrom { get; set; }

        public int IDUnitTo { get; set; }


        public ItemUnitIDData(int idItem, decimal amountFrom, int idUnitFrom = int.MinValue, int idUnitTo = int.MinValue)
        {
            IDItem = idItem;
            AmountFrom = amountFrom;
            IDUnitFrom = idUnitFrom;
            IDUnitTo = idUnitTo;
        }
    }
}
