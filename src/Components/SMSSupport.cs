/*
 * Keeps a registry of ISMSProvider instances keyed by their Code. The static constructor registers
 * the built-in gateway provider. The dictionary overload reads the number and text from
 * parameters, while the provider code, login and password come from configuration. Sending happens
 * only when SMSAllow is true, and a configured test number replaces the recipient. A lock on the
 * registry guards both registration and sending.
 */
using System;
using System.Collections.Generic;
using AvalancheX;
using AvalancheX.Components;

namespace VELVITO.Library.Components
{
    /// <summary>
    /// Supportní metody pro komunikaci a odeslání SMS zpráv.
    /// </summary>
    public static class SMSSupport
    {
        private static Dictionary<string, ISMSProvider> _providers;

        #region Konstruktory
        static SMSSupport()
        {
            _providers = new Dictionary<string, ISMSProvider>();
            RegisterProvider(new SMSBranaCZProvider());
        }
        #endregion

        /// <summary>
        /// Registruje providera.
        /// </summary>
        public static void RegisterProvider(ISMSProvider provider)
        {
            lock (_providers)
            {
                // Dictionary.Add throws ArgumentException for a code already registered, including
                // a second registration of the built-in provider.
                _providers.Add(provider.Code, provider);
            }
        }

        #region Veřejné metody
        /// <summary>
        /// Odesílání SMS.
        /// </summary>
        /// <param name="parameters">List parametrů.
        /// <c>String</c>NUM-Mobilní číslo", <c>String</c>NOTE:Text SMS.</param>
        public static void SendSMS(Dictionary<string, object> parameters)
        {
            // NUM is the recipient number and NOTE the message text. Both must be present.
            DictionarySupport.CheckParameters(parameters, "NUM", "NOTE");

            SendSMS(ApplicationContext.ConfigurationManager.GetValue<string>("SMSProviderCode"), DictionarySupport.GetParameterStringValue(parameters, "NUM"), DictionarySupport.GetParameterStringValue(parameters, "NOTE")
                , ApplicationContext.ConfigurationManager.GetValue<string>("SMSLogin"), ApplicationContext.ConfigurationManager.GetValue<string>("SMSPassword"));
        }

        /// <summary>
        /// Odesílání SMS.
        /// </summary>
        public static void SendSMS(string providerCode, string phoneNumber, string messageText, string login, string password)
        {
            // SMSAllow defaults to false, in which case nothing is sent and no error is raised.
            bool smsAllow = ApplicationContext.ConfigurationManager.GetValue<bool>("SMSAllow", false);
            if (smsAllow)
            {
                string testPhoneNumber = ApplicationContext.ConfigurationManager.GetValue<string>("SMSPhoneNumberTest", string.Empty);
                if (!string.IsNullOrEmpty(testPhoneNumber))
                {
                    phoneNumber = testPhoneNumber;
                }
                lock (_providers)
                {
                    // An unregistered provider code throws KeyNotFoundException. Because the send
                    // runs inside the lock, concurrent SMS sends are serialized.
                    _providers[providerCode].SendSMS(phoneNumber, messageText, login, password);
                }
            }
        }
        #endregion
    }
}
