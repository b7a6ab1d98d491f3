// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Document types (IDDocType). OrderOut 10003, Invoice 10010 and AdvanceInvoice 10036
    /// (OrderOutAdvance) are the codes src/ uses; the others have no known code.
    /// </summary>
    public enum DocTypes
    {
        ProductionOut = 1,
        PurchaseReturn = 2,
        PaymentDocument = 3,
        OrderOutCancel = 4,
        ProductionOutCancel = 5,
        PurchaseReturnCancel = 6,
        PaymentDocumentCancel = 7,
        OrderOut = 10003,
        Invoice = 10010,
        AdvanceInvoice = 10036
    }
}
