using VELVITO.Library.Core;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Item object types that the item links single out; the codes are those of
    /// <see cref="ObjectTypes"/>.
    /// </summary>
    public enum ObjectTypeValue
    {
        ItemSet = (int)ObjectTypes.ItemSet,
        ItemBOM = (int)ObjectTypes.ItemBOM,
        ItemTurnOver = (int)ObjectTypes.ItemTurnOver
    }
}
