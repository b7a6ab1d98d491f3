// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Role of a payment line (FlowPayment.IDAccountRole).
    /// </summary>
    public enum FlowPaymentAccountRole
    {
        Paid = 1
    }
}
