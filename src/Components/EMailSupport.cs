/*
 * Builds a System.Net.Mail message from a string-keyed parameter dictionary and sends it over
 * SMTP. SendEMail first checks the required keys and, if a test recipient is configured, sends the
 * mail there instead of to MAILTO. It then fills in the sender, recipients, subject and body, and
 * adds an optional alternate view, the attachments described in an XML document, and one named
 * attachment taken from a URL, a stream or a string. The SMTP host, port, credentials and SSL flag
 * come from configuration unless the dictionary itself carries SMTPSERVER. The two GetStream
 * overloads download a URL attachment into a MemoryStream, with or without credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Xml.Linq;
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Library.Common;

namespace VELVITO.Library.Components
{
    /// <summary>
    /// Třída s on email relevantními objekty a metodami.
    /// </summary>
    public static class EMailSupport
    {
        // Prohlížeč webových stránek IExplorer defaultně používá pro textové části položky kódování Unicode (UTF-16).
        // Aplikované opatření( na serveru SMS: "HTMLToEncodingWindows-1250"), pracují s kódováním windows-1250(ale nemusí zobrazovat všechny znaky, závisí na nastavení!).
        // Prohlížeč FireFox(kodovani iso-8859-2) a prohlížeče z mobilu kodování(iso-8859-2) odpovídaly, měly jednoznačné nastavení zkodování na rozdíl IE.
        // Protože se nepodařilo najít způsob jak nastavit kódování textové části ve zprávě přes System.Net.Mime.ContentType, bylo přistoupeno jiného, definováním
        // kódování pomocí parametru "ALTERNATEVIEWENCODING", kde člen ALTERNATEVIEW (pohledy v MailMessage je kolekce) je poskytne klientovy mailu pomoci HTML Tag "<meta>"
        // informaci o kódování.  
        // Takže pro  hlídám kódování textové části.
        // !!!!To, že se vypsalo v mailu "Message encoded has 'Western European (ISO)" nic neznamenalo, vypisuji si příchozí zprávy a problémy s kódováním odmazávám.

        #region Konstanty

        private const string defaultEncodingName = "iso-8859-2";
        /// <summary>
        /// Used as the media type for the alternate view, and for any attachment built with an
        /// explicit ContentType, whenever no MIME type is given.
        /// </summary>
        private const string defaultMimeType = "text/plain";

        #endregion

        #region Veřejné metody

        /// <summary>
        /// Tato metoda odešle email na zadanou adresu. Je možné zadat běžné hodnoty, montovat html a přidat přílohu.
        /// SMTP server se identifikuje na základě jména počítače ze kterého je odesílán
        /// nebo  na výčtu SMTP serverů v app.config v odstavci configSections
        /// případně se použije "localhost".
        /// </summary>
        /// <example>
        /// <code>
        /// parameters.Clear();
        /// parameters.Add("MAILFROM", subject.EMailAddress);
        /// parameters.Add("MAILTO", smtpServer);
        /// parameters.Add("SUBJECT", subject.Email);
        /// parameters.Add("BODY", string.Format("Přehled chyb ze dne {0:dd.MM.yyyy hh:mm:ss}.", DateTime.Now));
        /// </code>
        /// </example>
        public static bool SendEMail(Dictionary<string, object> parameters)
        {
            // These four keys are the only ones checked up front. Every other key read below is
            // optional, and its branch is skipped when the value comes back null or empty.
            DictionarySupport.CheckParameters(parameters, "MAILFROM", "MAILTO", "SUBJECT", "BODY");
            string mailTo = DictionarySupport.GetParameterStringValue(parameters, "MAILTO");
            // The default is empty, so normal runs keep MAILTO. A non-empty value replaces the
            // whole To list, but the MAILCC addresses added later are left as given.
            string testRecipient = ApplicationContext.ConfigurationManager.GetValue<string>("SendViaSmtpRecipientTEST", string.Empty);

            if (!string.IsNullOrEmpty(testRecipient))
            {
                // v případě pouze testovacího běhu je potřeba odeslat mail na testovací adresu
                mailTo = testRecipient;
            }

            MailMessage mail = new MailMessage();
            try
            {
                // NAMEFROM is the optional display name shown with the sender address.
                mail.From = new MailAddress(DictionarySupport.GetParameterStringValue(parameters, "MAILFROM"), DictionarySupport.GetParameterStringValue(parameters, "NAMEFROM"));
                // Comma, semicolon and pipe are all accepted as separators. Empty pieces are
                // dropped and the rest are rejoined with commas, the list form
                // MailAddressCollection.Add parses, so "a;b|c;" becomes "a,b,c".
                mail.To.Add(string.Join(",", mailTo.Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)));
                mail.Subject = DictionarySupport.GetParameterStringValue(parameters, "SUBJECT");
                mail.Body = DictionarySupport.GetParameterStringValue(parameters, "BODY");
            }
            catch (Exception ex)
            {
                // A missing or malformed address makes the method return false without sending
                // anything. Any other exception from building the header is rethrown to the
                // caller.
                if ((ex is ArgumentNullException) || (ex is ArgumentException) || (ex is FormatException))
                {
                    return false;
                }
                else
                {
                    throw ex;
                }
            }
            // MAILCC addresses are split the same way as MAILTO but go into Bcc, so the other
            // recipients never see them.
            string text = DictionarySupport.GetParameterStringValue(parameters, "MAILCC");
            if (!string.IsNullOrEmpty(text))
            {
                mail.Bcc.Add(string.Join(",", text.Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)));
            }
            // Comparison is case-insensitive, so "html" gives an HTML body. Any other non-empty
            // value forces plain text, and an absent value leaves the MailMessage default.
            text = DictionarySupport.GetParameterStringValue(parameters, "BODYFORMAT");
            if (!string.IsNullOrEmpty(text))
            {
                mail.IsBodyHtml = text.ToUpper() == "HTML";
            }
            // The alternate view lets the sender name the charset of the text part, as described
            // above. The encoding falls back to iso-8859-2 and the MIME type to text/plain.
            // Encoding.GetEncoding throws for an unknown encoding name.
            text = DictionarySupport.GetParameterStringValue(parameters, "ALTERNATEVIEW");
            if (!string.IsNullOrEmpty(text))
            {
                string alternateViewEncodingName = DictionarySupport.GetParameterStringValue(parameters, "ALTERNATEVIEWENCODING");
                string alternateViewMimeType = DictionarySupport.GetParameterStringValue(parameters, "ALTERNATEVIEWMIMETYPE");
                Encoding enc = Encoding.GetEncoding(string.IsNullOrEmpty(alternateViewEncodingName) ? defaultEncodingName : alternateViewEncodingName);
                if (string.IsNullOrEmpty(alternateViewMimeType))
                {
                    alternateViewMimeType = defaultMimeType;
                }
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(text, enc, alternateViewMimeType));
            }
            // Reused at the end of this block, where it is overwritten by ATTCHNAME for the
            // single-attachment case.
            string attachmentName = string.Empty;
            string xml = DictionarySupport.GetParameterStringValue(parameters, "XMLDOCUMENT");
            if (!string.IsNullOrEmpty(xml))
            {
                // These dictionary values are only defaults. An Attachment element's attribute
                // overrides them, and because the variables are never reset, the override carries
                // over to later elements: if the first element has MimeType="application/pdf" and
                // the second has none, the second is also sent as application/pdf.
                string attachmentEncodingName = DictionarySupport.GetParameterStringValue(parameters, "ATTCHENCODING");
                string attachmentMimeType = DictionarySupport.GetParameterStringValue(parameters, "ATTCHMIMETYPE");
                string attachmentTransferEncoding = DictionarySupport.GetParameterStringValue(parameters, "ATTCHTRANSFERENCODING");

                // Only children of the root element that are named Attachment are read, and the
                // root's own name is not checked. XDocument.Parse throws on malformed XML.
                IEnumerable<XElement> elements = XDocument.Parse(xml).Root.Elements("Attachment");
                foreach (XElement entry in elements)
                {
                    attachmentMimeType = entry.Attribute("MimeType") != null ? entry.Attribute("MimeType").Value : attachmentMimeType;
                    attachmentEncodingName = entry.Attribute("Encoding") != null ? entry.Attribute("Encoding").Value : attachmentEncodingName;
                    attachmentTransferEncoding = entry.Attribute("TransferEncoding") != null ? entry.Attribute("TransferEncoding").Value : attachmentTransferEncoding;
                    // Name has no fallback, so an element without it throws here.
                    attachmentName = entry.Attribute("Name").Value;
                    XAttribute attachmentTypeAttribute = entry.Attribute("Type");
                    byte[] bytes = null;
                    // A missing Type or Type="Content" means the element text is Base64 data. Any
                    // other Type treats the text as a URI and fetches the file through
                    // WebFileSupport.GetFile.
                    if (attachmentTypeAttribute == null || attachmentTypeAttribute.Value == "Content")
                    {
                        bytes = Convert.FromBase64String(entry.Value);
                    }
                    else
                    {
                        (byte[] file, string fileName, string mimeType) = WebFileSupport.GetFile(new Uri(entry.Value));
                        bytes = file;
                        // The file name reported by the service is used only when the element gave
                        // no name or the name "unknown".
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            if (string.IsNullOrEmpty(attachmentName) || attachmentName == "unknown")
                            {
                                attachmentName = fileName;
                            }
                        }
                        // The service's MIME type fills in only when none is set yet, including
                        // one carried over from an earlier element.
                        if (!string.IsNullOrEmpty(mimeType) && string.IsNullOrEmpty(attachmentMimeType))
                        {
                            attachmentMimeType = mimeType;
                        }
                    }
                    Stream stream = new MemoryStream(bytes);
                    // With no charset, the attachment is built from the name alone, so any MIME
                    // type or transfer encoding gathered for this element is not applied.
                    if (string.IsNullOrEmpty(attachmentEncodingName))
                    {
                        Attachment att = new Attachment(stream, attachmentName);
                        mail.Attachments.Add(att);
                    }
                    else
                    {
                        ContentType contentType = new ContentType();
                        contentType.MediaType = string.IsNullOrEmpty(attachmentMimeType) ? defaultMimeType : attachmentMimeType;
                        contentType.CharSet = attachmentEncodingName;
                        contentType.Name = attachmentName;
                        Attachment att = new Attachment(stream, contentType);
                        if (!string.IsNullOrEmpty(attachmentTransferEncoding))
                        {
                            // The name is parsed case-insensitively, so "base64" maps to
                            // TransferEncoding.Base64. A name that is not a TransferEncoding
                            // member throws ArgumentException.
                            att.TransferEncoding = (TransferEncoding)Enum.Parse(typeof(TransferEncoding), attachmentTransferEncoding, true);
                        }
                        mail.Attachments.Add(att);
                    }
                }
            }
            // ATTCHNAME switches on the single attachment. The same ATTCHENCODING, ATTCHMIMETYPE
            // and ATTCHTRANSFERENCODING keys that serve as XML defaults also apply to it.
            attachmentName = DictionarySupport.GetParameterStringValue(parameters, "ATTCHNAME");
            if (!string.IsNullOrEmpty(attachmentName))
            {
                string attachmentUrl = DictionarySupport.GetParameterStringValue(parameters, "ATTCHURL");
                string attachment = DictionarySupport.GetParameterStringValue(parameters, "ATTCH");
                Stream attachmentStream = DictionarySupport.GetParameterValue<Stream>(parameters, "ATTCHSTREAM");
                ICredentials attachmentCredentials = DictionarySupport.GetParameterValue<ICredentials>(parameters, "ATTCHCREDENTIALS");
                string attachmentEncodingName = DictionarySupport.GetParameterStringValue(parameters, "ATTCHENCODING");
                string attachmentMimeType = DictionarySupport.GetParameterStringValue(parameters, "ATTCHMIMETYPE");
                string attachmentTransferEncoding = DictionarySupport.GetParameterStringValue(parameters, "ATTCHTRANSFERENCODING");

                // Unlike the XML branch, this attachment always gets a ContentType. The media type
                // falls back to text/plain, and the charset is set only when one is given.
                ContentType attachmentContentType = new ContentType();
                attachmentContentType.MediaType = string.IsNullOrEmpty(attachmentMimeType) ? defaultMimeType : attachmentMimeType;
                if (!string.IsNullOrEmpty(attachmentEncodingName))
                {
                    attachmentContentType.CharSet = attachmentEncodingName;
                }
                attachmentContentType.Name = attachmentName;
                Attachment att = null;
                // The sources are tried in a fixed order: URL, then stream, then string. Only the
                // first one present is used, and if none is present no attachment is added.
                if (!string.IsNullOrEmpty(attachmentUrl))
                {
                    Uri uri = new Uri(attachmentUrl);
                    // The credential-taking overload is chosen only when ATTCHCREDENTIALS was
                    // supplied.
                    att = new Attachment(attachmentCredentials == null ? GetStream(uri) : GetStream(uri, attachmentCredentials), attachmentContentType);
                }
                else if (attachmentStream != null)
                {
                    att = new Attachment(attachmentStream, attachmentContentType);
                }
                else if (!string.IsNullOrEmpty(attachment))
                {
                    // The string content is written with the prepared ContentType, so its charset
                    // and name apply.
                    att = Attachment.CreateAttachmentFromString(attachment, attachmentContentType);
                }
                if (att != null)
                {
                    if (!string.IsNullOrEmpty(attachmentTransferEncoding))
                    {
                        att.TransferEncoding = (TransferEncoding)Enum.Parse(typeof(TransferEncoding), attachmentTransferEncoding, true);
                    }
                    mail.Attachments.Add(att);
                }
            }

            // převzetí parametrů z konfiguračního souboru
            string smtpServer = ApplicationContext.ConfigurationManager.GetValue<string>("SMTPSERVER");
            // The user name and password default to empty, which later leaves the client's own
            // credentials in place.
            string smtpUserName = ApplicationContext.ConfigurationManager.GetValue<string>("SMTPSERVERUSERNAME", string.Empty);
            string smtpPassword = ApplicationContext.ConfigurationManager.GetValue<string>("SMTPSERVERPASSWORD", string.Empty);
            bool smtpEnableSsl = ApplicationContext.ConfigurationManager.GetValue<bool>("SMTPSERVERENABLESSL", false);
            // The presence of SMTPSERVER in the dictionary replaces all four settings at once. A
            // missing dictionary user name, password or SSL flag then falls back to empty or
            // false, not to the configured values.
            if (parameters.ContainsKey("SMTPSERVER"))
            {
                smtpServer = DictionarySupport.GetParameterStringValue(parameters, "SMTPSERVER");
                smtpUserName = DictionarySupport.GetParameterValueOrDefault<string>(parameters, "SMTPSERVERUSERNAME", string.Empty);
                smtpPassword = DictionarySupport.GetParameterValueOrDefault<string>(parameters, "SMTPSERVERPASSWORD", string.Empty);
                smtpEnableSsl = DictionarySupport.GetParameterValueOrDefault<bool>(parameters, "SMTPSERVERENABLESSL", false);
            }

            SmtpClient smtp = null;
            // A value of the form "host:port" is split, so "smtp:587" connects to host smtp on
            // port 587. IndexOf must be greater than zero, so a leading colon is not treated as a
            // port separator. int.Parse throws if the port is not numeric.
            if (smtpServer.IndexOf(':') > 0)
            {
                string[] split = smtpServer.Split(':');
                smtp = new SmtpClient(split[0], int.Parse(split[1]));
            }
            else
            {
                smtp = new SmtpClient(smtpServer);
            }
            // Explicit credentials are set only when both the user name and the password are
            // non-empty.
            if (!string.IsNullOrEmpty(smtpUserName) && !string.IsNullOrEmpty(smtpPassword))
            {
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new NetworkCredential(smtpUserName, smtpPassword);
            }
            if (smtpEnableSsl)
            {
                smtp.EnableSsl = true;
            }
            // The finally block disposes the client and the message even if Send throws. The
            // exception still propagates, so false is returned only for the address errors above.
            try
            {
                smtp.Send(mail);
            }
            finally
            {
                smtp.Dispose();
                mail.Dispose();
            }
            return true;
        }

        #endregion

        #region Soukromé metody

        /// <summary>
        /// Stažení externího zdroje.
        /// </summary>
        private static Stream GetStream(Uri uri)
        {
            if (uri == null)
            {
                // A null URI raises NullReferenceException carrying the parameter name.
                throw new NullReferenceException("uri");
            }
            WebRequest request = WebRequest.Create(uri);
            // The timeout is 240000 ms, that is four minutes for the request.
            request.Timeout = 240000;
            WebResponse response = request.GetResponse();
            MemoryStream result = new MemoryStream();
            // If there is no response or no response stream, an empty MemoryStream is returned.
            if (response != null)
            {
                Stream stream = response.GetResponseStream();
                if (stream != null)
                {
                    stream.CopyStream(result);
                }
                // The response is closed only after its body has been copied into the memory
                // buffer.
                response.Close();
            }
            return result;
        }

        /// <summary>
        /// Stažení externího zdroje s užitím přihlašovacích údajů.
        /// </summary>
        private static Stream GetStream(Uri uri, ICredentials credentials)
        {
            if (uri == null)
            {
                throw new NullReferenceException("uri");
            }
            // Both arguments are required here. The caller uses the other overload when it has no
            // credentials.
            if (credentials == null)
            {
                throw new NullReferenceException("credentials");
            }
            using (WebClient client = new WebClient())
            {
                client.Credentials = credentials;
                // The whole body is downloaded into memory, and Position is set to 0 so the
                // attachment is read from the start.
                return new MemoryStream(client.DownloadData(uri))
                {
                    Position = 0
                };
            }
        }

        #endregion
    }
}
