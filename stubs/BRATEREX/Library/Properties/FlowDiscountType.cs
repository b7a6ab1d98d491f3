// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Discount type of a line price (FlowPrice.IDFlowDiscountType). Manual is 1001, the code
    /// DocPrice.cs checks in the same rules for document discounts.
    /// </summary>
    public enum FlowDiscountType
    {
        Manual = 1001
    }
}
