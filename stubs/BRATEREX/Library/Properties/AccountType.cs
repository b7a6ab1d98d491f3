// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Payment account type (FlowPayment.IDAccountType). Cash 10, Cheque 20, Loan 30, CreditCard 40
    /// and Account 70 are the codes src/ names in its comments and lists (DocBiz.PropertyInfos.cs,
    /// FlowPayment.cs); Deposit and Compensation have no known code.
    /// </summary>
    public enum AccountType
    {
        Deposit = 1,
        Compensation = 2,
        Cash = 10,
        Cheque = 20,
        Loan = 30,
        CreditCard = 40,
        Account = 70
    }
}
