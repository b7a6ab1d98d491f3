// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Document-line code lists.
    /// </summary>
    public static class DefDocEnums
    {
        /// <summary>
        /// Object type of the item on a line (FlowItem.ItemIDObjectType). Service items are 2020
        /// (Item/Service.cs); 2070 is the first set type that Item/ItemLink.cs allows in a set link.
        /// </summary>
        public enum DefItemObjectTypeEnum
        {
            ServiceUse = 2020,
            Set = 2070
        }

        /// <summary>
        /// Position of a line within a linked group (FlowItem.LinkPosition); 10 is the main one
        /// (Sale/OrderOutFlow.cs).
        /// </summary>
        public enum DefAmountLinkPositionEnum
        {
            Main = 10
        }
    }
}
