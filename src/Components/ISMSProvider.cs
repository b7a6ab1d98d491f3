/*
 * Sends an SMS text to a phone number with login and password given on each call; Code identifies
 * the provider.
 */
namespace VELVITO.Library.Components
{
    using AvalancheX;

    public interface ISMSProvider
    {
        string Code { get; }

        void SendSMS(string phoneNumber, string messageText, string login, string password);
    }
}
