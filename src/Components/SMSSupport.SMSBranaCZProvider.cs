/*
 * Sends one SMS through an HTTP gateway. LoginCommand builds the authentication query (login,
 * timestamp, a random 50-letter salt, and an MD5 hash of password, timestamp and salt), and
 * SendSMS appends the queue action and posts an XML queue holding a single sms element built by
 * SendSmsLine. The gateway's XML reply is scanned for err codes: any code other than "0" raises an
 * AvalancheException, with each code described by GetErrorMessage. The salt lives in a static
 * field that each new LoginCommand replaces.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using System.Linq;
using System.Security.Cryptography;
using System.Globalization;
using AvalancheX;
using AvalancheX.Components;

namespace VELVITO.Library.Components
{
    /// <summary>
    /// Provider SMSBrána.cz.
    /// </summary>
    public sealed class SMSBranaCZProvider : ISMSProvider
    {
        /// <summary>
        /// Kod providera.
        /// </summary>
        public const string ProviderCode = "SMSBranaCZProvider";

        #region Vlastnosti
        /// <summary>
        /// Kod providera.
        /// </summary>
        public string Code
        {
            // SMSSupport stores providers under this value and looks them up by the
            // SMSProviderCode setting.
            get { return ProviderCode; }
        }
        #endregion

        #region Veřejné metody
        /// <summary>
        /// Akce pro odeslání SMS.
        /// </summary>
        public void SendSMS(string phoneNumber, string messageText, string login, string password)
        {
            // The gateway address comes from the setting SMSBranaCZUrl; its default is the provider's address.
            string baseUrl = ApplicationContext.ConfigurationManager.GetValue<string>("SMSBranaCZUrl", "https://api.smsbrana.cz/smsconnect/http.php");

            // Constructing the LoginCommand generates a fresh salt for this request.
            LoginCommand loginCommand = new LoginCommand(login, password);

            // The POST body is "<queue><sms><number>…</number><message>…</message></sms></queue>",
            // with the number and text XML-escaped.
            string xmlData = "<queue>" + SendSmsLine.GetSmsToXml(phoneNumber, messageText) + "</queue>";
            // HttpUtility's collection returns a URL-encoded string. The action parameter is
            // appended after it with a leading ampersand.
            string queryString = loginCommand.GetQueryString();

            // action for send an sms
            queryString += "&action=xml_queue";
            // sestavím URI z BaseUrl a query stringu
            UriBuilder uriBuilder = new UriBuilder(baseUrl) { Query = queryString };

            // send request to SMS Brana
            HttpWebRequest webRequest = WebRequest.Create(uriBuilder.Uri) as HttpWebRequest;

            // vytvořím byte array požadavku (POST)
            byte[] requestData = Encoding.UTF8.GetBytes(xmlData);
            // ContentLength counts UTF-8 bytes, not characters: a Czech "č" takes two bytes.
            webRequest.ContentLength = requestData.Length;
            // stream pro data requestu -> byte array byte[]
            webRequest.ContentType = @"text/xml; encoding='utf-8'";
            // The body is written before GetResponse is called. GetResponse is what actually sends
            // the request and waits for the gateway's answer.
            webRequest.Method = "POST";

            // Necháme požadavek zformátovat do datového streamu
            using (Stream outputStream = webRequest.GetRequestStream())
            {
                // vyvoříme stream dat (byte[])
                outputStream.Write(requestData, 0, requestData.Length);
                outputStream.Close();

                // načtení odpovědi webového serveru - vlastní odeslání požadavku
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    // HttpWebRequest already throws WebException for error statuses, so only other
                    // non-200 success codes return here, silently and without reading the body.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return;
                    }

                    XmlDocument responseDocument = new XmlDocument();
                    // With no resolver, loading the reply does not fetch any external DTD or
                    // entity.
                    responseDocument.XmlResolver = null;
                    // The response is an XML document that contains the result  
                    using (System.IO.Stream responseStream = response.GetResponseStream())
                    {
                        responseDocument.Load(responseStream);
                    }

                    // The path is relative to the document, so the root element must be result and
                    // its err children are selected.
                    XmlNodeList errors = responseDocument.SelectNodes(@"result/err");

                    if (errors != null)
                    {
                        // "0" means success. Any other code, for example "9", throws with the
                        // message "9 nedostatečný kredit". All err nodes are listed, including
                        // those with "0".
                        if (errors.Cast<XmlNode>().Any(p => p.InnerText != "0"))
                        {
                            throw new AvalancheX.AvalancheException(String.Join(", ", errors.Cast<XmlNode>().Select(GetErrorMessage)), AvalancheX.ExceptionReportMode.Silent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a Czech description to a known code, so "3" becomes "3 neplatný hash nebo
        /// password". An unknown code is returned alone.
        /// </summary>
        private string GetErrorMessage(XmlNode node)
        {
            string result = node.InnerText;
            switch (result)
            {
                case "-1":
                    result += " duplicitní user_id";
                    break;
                case "1":
                    result += " neznámá chyba";
                    break;
                case "2":
                    result += " neplatný login";
                    break;
                case "3":
                    result += " neplatný hash nebo password";
                    break;
                case "4":
                    result += " neplatný time";
                    break;
                case "5":
                    result += " nepovolená IP";
                    break;
                case "6":
                    result += " neplatný název akce";
                    break;
                case "7":
                    result += " tato sul byla již jednou za daný den použita";
                    break;
                case "8":
                    result += " nebylo navázáno spojení s databází";
                    break;
                case "9":
                    result += " nedostatečný kredit";
                    break;
                case "10":
                    result += " neplatné číslo příjemce SMS";
                    break;
                case "11":
                    result += " prázdný text zprávy";
                    break;
                case "12":
                    result += " SMS je delší než povolených 459 znaků";
                    break;
                default:
                    // nothing to do
                    break;
            }
            return result;
        }
        #endregion

        private sealed class SendSmsLine
        {
            #region Proměnné

            private string _messageText;
            private string _recipientNumber;

            #endregion

            #region Veřejné metody

            /// <summary>
            /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ', so "A &amp; B" is sent
            /// as "A &amp;amp; B".
            /// </summary>
            public static string GetSmsToXml(string phoneNumber, string messageText)
            {
                return @"<sms><number>" + System.Security.SecurityElement.Escape(phoneNumber) + "</number><message>" + System.Security.SecurityElement.Escape(messageText) + "</message></sms>";
            }

            #endregion
        }

        private sealed class LoginCommand
        {
            #region Proměnné

            /// <summary>
            /// SMSBrána heslo.
            /// </summary>
            private readonly string _password;

            /// <summary>
            /// SMSBrána login.
            /// </summary>
            private readonly string _userName;

            /// <summary>
            /// Static, so it is shared by every LoginCommand. Each constructor overwrites it, and
            /// GetQueryString and GetMd5Hash read whatever value was stored last.
            /// </summary>
            private static string m_salt;

            #endregion

            #region Konstanty

            /// <summary>
            /// Délka posolu pro hash password.
            /// </summary>
            private const byte DEFAULT_SALT_LENGTH = 50;

            #endregion

            #region Konstruktory

            public LoginCommand(string username, string password)
            {
                // The salt has 50 characters and is sent as sul, and it is also mixed into the
                // hash.
                m_salt = CreateSalt(DEFAULT_SALT_LENGTH);

                _userName = username;
                _password = password;
            }

            #endregion

            #region Soukromé metody

            /// <summary>
            /// Each random byte is reduced modulo 26 and added to 65, giving the uppercase letters
            /// A to Z. A byte of 200 gives 200 % 26 = 18, so the letter is 'S'.
            /// </summary>
            private string CreateSalt(int length)
            {
                StringBuilder salt = new StringBuilder();
                salt.Capacity = length;
                // generátor náhodných textů (velká písmena)
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    // Math.Max keeps the array size from going negative. Normally the array holds
                    // exactly one byte per character.
                    byte[] randomBytes = new byte[Math.Max(length, 0)];
                    rng.GetBytes(randomBytes);

                    for (int i = 0; i < length; ++i)
                    {
                        char c = Convert.ToChar(65 + randomBytes[i] % 26);
                        salt.Append(c);
                    }
                }

                return salt.ToString(0, length);
            }

            private string GetDateTimeString()
            {
                // The time comes from DateTimeSupport.CESTNow, not from the local clock.
                DateTime now = DateTimeSupport.CESTNow;
                int year = now.Year;
                int month = now.Month;
                int day = now.Day;
                int hour = now.Hour;
                int minute = now.Minute;
                int second = now.Second;

                // The format is yyyyMMddTHHmmss, 15 characters. Hour 9, minute 5 and second 7 give
                // the time part "T090507".
                return string.Format(CultureInfo.InvariantCulture, "{0:D4}{1:D2}{2:D2}T{3:D2}{4:D2}{5:D2}", year, month, day, hour, minute, second);
            }

            /// <summary>
            /// Hashes the password, then the timestamp, then the salt as UTF-8 with MD5, and
            /// returns lowercase hex. An empty salt gives an empty auth value.
            /// </summary>
            private string GetMd5Hash()
            {
                string authString = string.Empty;

                if (!string.IsNullOrEmpty(m_salt))
                {
                    StringBuilder result = new StringBuilder();
                    result.Append(_password);

                    // The timestamp is formatted again here, separately from the time parameter
                    // set in GetQueryString.
                    string dateTime = GetDateTimeString();

                    result.Append(dateTime);
                    result.Append(m_salt);

                    using (MD5 md5Hash = MD5.Create())
                    {
                        string source = result.ToString();
                        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(source));

                        StringBuilder stringBuilder = new StringBuilder();
                        foreach (byte t in data)
                        {
                            // "x2" writes two lowercase hex digits per byte, so the 16-byte digest
                            // becomes 32 characters.
                            stringBuilder.Append(t.ToString("x2", CultureInfo.InvariantCulture));
                        }
                        authString = stringBuilder.ToString();
                    }
                }

                return authString;
            }

            #endregion

            #region Veřejné metody
            /// <summary>
            /// Produces "login=…&amp;time=…&amp;sul=…&amp;auth=…" in that order, URL-encoded.
            /// SendSMS appends the action parameter afterwards.
            /// </summary>
            public string GetQueryString()
            {
                var queryString = HttpUtility.ParseQueryString(string.Empty);
                queryString.Set("login", this._userName);
                queryString.Set("time", GetDateTimeString());
                queryString.Set("sul", m_salt);
                queryString.Set("auth", GetMd5Hash());

                return queryString.ToString();
            }

            #endregion
        }
    }
}
