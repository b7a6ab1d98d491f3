/*
 * Single-method contract exposing an argumentless Update call.
 */
namespace VELVITO.Library.Payment
{
    public interface IPaymentOrderTransEx
    {
        void Update();
    }
}
