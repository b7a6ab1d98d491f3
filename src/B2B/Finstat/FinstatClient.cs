namespace VELVITO.Library.B2B.Finstat
{
    using System.Collections.Specialized;
    using System.Security.Cryptography;
    using System.Text;

    using AvalancheX;

    using Newtonsoft.Json;

    /// <summary>
    /// Client of the Finstat.sk API (Slovak company register). Its settings:
    /// FinstatEnabled (bool, default false), FinstatApiUrl (default <see cref="ApiUrlDefault"/>),
    /// FinstatApiKey and FinstatPrivateKey (default empty).
    /// </summary>
    public class FinstatClient
    {
        /// <summary>
        /// The API's address; a request goes to this address followed by "/detail.json".
        /// </summary>
        public const string ApiUrlDefault = "https://www.finstat.sk/api";

        /// <summary>
        /// Whether Slovak companies are looked up at Finstat.sk; read from the configuration on every use.
        /// </summary>
        public static bool Enabled
        {
            get { return ApplicationContext.ConfigurationManager.GetValue<bool>("FinstatEnabled", false); }
        }

        /// <summary>
        /// Asks for the detail of the company with the number <paramref name="ico"/>. An answer other than 2xx
        /// (404 when there is no such company, 403 for a wrong key or hash) throws a WebException.
        /// </summary>
        public DetailResult RequestDetail(string ico)
        {
            string url = ApplicationContext.ConfigurationManager.GetValue<string>("FinstatApiUrl", ApiUrlDefault);
            string apiKey = ApplicationContext.ConfigurationManager.GetValue<string>("FinstatApiKey", string.Empty);
            string privateKey = ApplicationContext.ConfigurationManager.GetValue<string>("FinstatPrivateKey", string.Empty);

            NameValueCollection values = new NameValueCollection()
            {
                { "ico", ico },
                { "apiKey", apiKey },
                { "Hash", ComputeVerificationHash(apiKey, privateKey, ico) }
            };

            using (WebClientWithTimeout client = new WebClientWithTimeout())
            {
                // The ".json" suffix asks for a JSON answer instead of XML.
                byte[] answer = client.UploadValues(url.TrimEnd('/') + "/detail.json", "POST", values);
                return JsonConvert.DeserializeObject<DetailResult>(Encoding.UTF8.GetString(answer));
            }
        }

        /// <summary>
        /// The request's hash: SHA-256, in lower-case hex, of "SomeSalt+{apiKey}+{privateKey}++{ico}+ended".
        /// </summary>
        private static string ComputeVerificationHash(string apiKey, string privateKey, string hashParam)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(string.Format("SomeSalt+{0}+{1}++{2}+ended", apiKey, privateKey, hashParam));
            StringBuilder sb = new StringBuilder();
            using (SHA256 sha = SHA256.Create())
            {
                foreach (byte b in sha.ComputeHash(bytes))
                {
                    sb.Append(b.ToString("x2"));
                }
            }

            return sb.ToString();
        }
    }
}
