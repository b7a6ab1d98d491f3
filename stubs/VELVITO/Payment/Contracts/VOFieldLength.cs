// Stand-in for the VELVITO payment contracts (outside library, not available): the maximum lengths of a payment
// order's text fields, written from src/'s caller (Payment/PaymentOrder.cs, used as `(int)VOFieldLength.X` in
// StringMaxLength rules). The lengths are chosen, not known: ClientOrderID leaves room for the ".n" attempt suffix
// under PaymentOrderTrans's 255, IP matches PaymentOrderTrans.CustomerIP (50), VOUrl matches PaymentService.NotifyUrl
// (2000); the others are common column sizes.
namespace VELVITO.Payment.Contracts
{
    public enum VOFieldLength
    {
        /// <summary>First name and last name.</summary>
        Name = 100,
        ClientOrderID = 200,
        IP = 50,
        Description = 255,
        Email = 255,
        Phone = 50,
        /// <summary>The continue (return) URL.</summary>
        VOUrl = 2000
    }
}
