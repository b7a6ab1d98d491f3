// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library
{
    /// <summary>
    /// Value type of an item property (ItemProp.IDPropType).
    /// </summary>
    public enum PropertyType
    {
        Text = 1,
        Number = 2,
        Decimal = 3,
        Date = 4,
        Boolean = 5,
        Combo = 6,
        Multi = 7
    }
}
