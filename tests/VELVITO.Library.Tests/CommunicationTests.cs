/*
 * Integration tests for the messaging layer: e-mail records and their attachments, SMTP delivery
 * to an in-process server on the loopback address, reading files by URL from a local HTTP server,
 * SMS records and the gateway request, message templates and include expansion, B2C customer and
 * order messages with their operation history, and company lookup. Tests that point configuration
 * at a local server clear the enabling and URL keys in a finally block, so the tests after them
 * see those keys unset. Most tests build a record, then save or send it, and then either read it
 * back or inspect what the local server received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AvalancheX;
using AvalancheX.Library.Common;
using BRATEREX.B2C.API;
using netDumbster.smtp;
using VELVITO.Example;
using VELVITO.Library.Common;
using VELVITO.Library.Components;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Sale;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class CommunicationTests
    {
        /// <summary>
        /// xUnit creates a fresh instance of this class for each test method, so Host.Start runs
        /// before every test.
        /// </summary>
        public CommunicationTests() => Host.Start();

        /// <summary>
        /// Cast to the concrete type whose Set the tests call to change settings at run time.
        /// </summary>
        private static ConfigurationManager Config => (ConfigurationManager)ApplicationContext.ConfigurationManager;

        private static SimpleSmtpServer StartSmtp(int port)
        {
            return Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port).Build();
        }

        private static SmtpMessage WaitForMail(SimpleSmtpServer smtp)
        {
            // Polls at most 100 times at 50 ms, about 5 seconds in all, because delivery can
            // finish after Send returns; the loop ends as soon as one message has arrived.
            for (int i = 0; i < 100 && smtp.ReceivedEmailCount == 0; i++) Thread.Sleep(50);
            // Fails if nothing arrived in time or more than one message did; otherwise returns the
            // only message.
            return Assert.Single(smtp.ReceivedEmail);
        }

        private static EMail NewEMail(string addrTo, string subject, string body)
        {
            // A GUID in N format (32 hex digits, no hyphens) gives each mail its own key across
            // runs.
            EMail mail = EMail.New(1, 1, "KEY-" + Guid.NewGuid().ToString("N"), DateTime.Now);
            // A fixed, well-formed sender keeps the sender valid, so each test varies only
            // recipients, subject and body.
            mail.AddrFrom = "service@velvito.test";
            mail.AddrTo = addrTo;
            mail.Subject = subject;
            mail.Body = body;
            return mail;
        }

        // C-6: an e-mail with two attachments is saved and read back.
        [Fact]
        public void EMailWithAttachmentsIsSavedAndFetchedBack()
        {
            EMail mail = NewEMail("anna@customer.test", "Your invoice", "<p>Invoice attached.</p>");
            // Built from bytes in memory, with the name and MIME type given explicitly.
            EMailAttachment invoice = mail.EMailAttachmentCollection.AddNew("invoice.pdf", "application/pdf", binaryData: new byte[] { 1, 2, 3 });
            // A GUID file name in the temp folder avoids collisions between runs; the file is
            // written so the second attachment has real content to read from disk.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "terms");
            // Given only a path, the attachment takes its name from the file; the assertion below
            // expects application/octet-stream as its type.
            mail.EMailAttachmentCollection.AddNew(filePath: path);
            // Writes the in-memory bytes to a new file; reading it back checks that the three
            // bytes are unchanged.
            invoice.FileSaveAs(path + ".pdf");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path + ".pdf"));
            // Save returns the stored object, so the variable is reassigned to pick up the
            // assigned IDEMail.
            mail = mail.Save();

            EMail fetched = EMail.Get(mail.IDEMail);
            Assert.True(fetched.IDEMail > 0);
            Assert.Equal(("anna@customer.test", "Your invoice", "<p>Invoice attached.</p>"), (fetched.AddrTo, fetched.Subject, fetched.Body));
            // Ordering by a bool puts false first, so the invoice (key false) always precedes the
            // text file (key true), whatever order the fetch returns.
            Assert.Equal(new[] { ("invoice.pdf", "application/pdf"), (Path.GetFileName(path), "application/octet-stream") },
                fetched.EMailAttachmentCollection.Select(a => (a.FileName, a.ContentType)).OrderBy(a => a.FileName != "invoice.pdf"));
        }

        // C-6: the rules refuse a save with an empty or malformed field, with the rule's text.
        [Theory]
        [InlineData("", "Subject", "To is required.")]
        [InlineData("not an address", "Subject", "To is not in the expected format.")]
        [InlineData("anna@customer.test", "", "Subject is required.")]
        public void EMailWithMissingFieldIsNotSaved(string addrTo, string subject, string brokenRule)
        {
            // Each data row breaks exactly one field; the other fields are valid.
            EMail mail = NewEMail(addrTo, subject, "Body");
            var ex = Assert.Throws<AvalancheException>(() => mail.Save());
            // Only the text after a colon and space is checked; whatever precedes it in the
            // message is not asserted.
            Assert.Contains(": " + brokenRule, ex.Message);
        }

        // C-6: the ticket tag written into a text is read back; the last tag wins, lower-case numbers are not tags.
        [Fact]
        public void TicketNumberRoundTripsThroughText()
        {
            // A tag formatted into a subject must parse back to the same number.
            Assert.Equal("A1B2", EMail.ParseTicketNumberFromText(EMail.FormatNumberTicketToText("A1B2", "Re: order")));
            // With two tags in one text, the later tag is returned.
            Assert.Equal("B2", EMail.ParseTicketNumberFromText("Re: [#ID:A1#] x [#ID:B2#]"));
            // A lower-case number does not count as a tag, so null comes back.
            Assert.Null(EMail.ParseTicketNumberFromText("[#ID:a1#] text"));
        }

        // C-6 + CMP-1: the mail goes through the server entry LOCAL to the SMTP server on this machine.
        [Fact]
        public void EMailWithAttachmentReachesLocalSmtpServer()
        {
            using SimpleSmtpServer smtp = StartSmtp(Host.SmtpPort);
            // Two recipients joined by a semicolon must arrive as two separate To addresses.
            EMail mail = NewEMail("anna@customer.test;petr@customer.test", "Order 42 ready", "<p>Order 42 is ready.</p>");
            mail.AddrCC = "office@velvito.test";
            mail.EMailAttachmentCollection.AddNew("order.txt", "text/plain", binaryData: Encoding.UTF8.GetBytes("order 42"));
            // Send uses the configured server entry, which must point at Host.SmtpPort for the
            // mail to reach this server.
            mail.Send();

            SmtpMessage received = WaitForMail(smtp);
            Assert.Equal("Order 42 ready", received.Subject);
            // Sorted before comparison so the order in which the recipients are listed does not
            // matter.
            Assert.Equal(new[] { "anna@customer.test", "petr@customer.test" }, received.ToAddresses.Select(a => a.Address).OrderBy(a => a));
            // The address set as AddrCC is asserted to arrive as a Bcc recipient, not in the To
            // list.
            Assert.Equal("office@velvito.test", Assert.Single(received.BccAddresses).Address);
            // The first part holds the body; Contains allows surrounding markup or whitespace.
            Assert.Contains("<p>Order 42 is ready.</p>", received.MessageParts[0].BodyData);
            // The attachment may be in any part: it must name order.txt in its headers and carry
            // exactly the attachment text as its body.
            Assert.Contains(received.MessageParts, p => p.HeaderData.Contains("name=order.txt") && p.BodyData == "order 42");
        }

        // CMP-1: a single named attachment, the SMTP server taken from the parameters.
        [Fact]
        public void SendEMailSendsNamedAttachmentToGivenServer()
        {
            // A free port keeps this server from clashing with the one the host configuration
            // points to.
            int port = LocalHttpServer.FreePort();
            using SimpleSmtpServer smtp = StartSmtp(port);
            // SendEMail reads upper-case keys: SMTPSERVER takes host:port, and ATTCH carries the
            // attachment content as a string, named by ATTCHNAME and typed by ATTCHMIMETYPE.
            bool sent = EMailSupport.SendEMail(new Dictionary<string, object>
            {
                { "MAILFROM", "service@velvito.test" }, { "NAMEFROM", "Tyre service" }, { "MAILTO", "anna@customer.test" },
                { "SUBJECT", "Price list" }, { "BODY", "See the attachment." }, { "SMTPSERVER", "127.0.0.1:" + port },
                { "ATTCHNAME", "prices.csv" }, { "ATTCH", "tyre;100" }, { "ATTCHMIMETYPE", "text/csv" }
            });

            Assert.True(sent);
            SmtpMessage received = WaitForMail(smtp);
            // The From address comes from MAILFROM; the display name from NAMEFROM is not checked.
            Assert.Equal("service@velvito.test", received.FromAddress.Address);
            Assert.Contains("See the attachment.", received.MessageParts[0].BodyData);
            Assert.Contains(received.MessageParts, p => p.HeaderData.Contains("text/csv") && p.HeaderData.Contains("prices.csv"));
        }

        // CMP-1: a malformed sender or recipient gives false before any server is asked; a missing body throws.
        [Theory]
        [InlineData("no sender", "anna@customer.test")]
        [InlineData("service@velvito.test", "no recipient")]
        public void SendEMailRefusesMalformedAddress(string from, string to)
        {
            // Port 1 on loopback is not expected to have a listener, so a false result here must
            // come from the address check.
            var parameters = new Dictionary<string, object> { { "MAILFROM", from }, { "MAILTO", to }, { "SUBJECT", "S" }, { "BODY", "B" }, { "SMTPSERVER", "127.0.0.1:1" } };
            Assert.False(EMailSupport.SendEMail(parameters));
            // Without BODY the call throws instead of returning false, even though the address is
            // still malformed, so the missing body is detected before the address is rejected.
            parameters.Remove("BODY");
            Assert.Throws<ArgumentException>(() => EMailSupport.SendEMail(parameters));
        }

        // CMP-2: a file read by URL from a server on this machine: its name, type, length and bytes.
        [Fact]
        public void WebFileIsReadFromLocalServer()
        {
            byte[] content = Encoding.UTF8.GetBytes("wheel,4\ntyre,8");
            // The handler answers every request with the same bytes; Content-Type and the
            // Content-Disposition filename are what GetInfo is expected to report.
            using var server = new LocalHttpServer((request, response) =>
            {
                response.ContentType = "text/csv";
                response.AddHeader("Content-Disposition", "attachment; filename=\"stock.csv\"");
                return content;
            });
            var uri = new Uri(server.BaseUri, "files/17");

            // Name comes from the Content-Disposition filename, type from Content-Type, and length
            // equals the byte count of the body.
            WebFileInfo info = WebFileSupport.GetInfo(uri);
            Assert.Equal(("stock.csv", "text/csv", (long)content.Length), (info.Name, info.ContentType, info.Length));
            Assert.Equal(content, WebFileSupport.ReadAllBytes(uri));
            (byte[] file, string fileName, _) = WebFileSupport.GetFile(uri);
            Assert.Equal(content, file);
            // Unlike GetInfo, which reported stock.csv, GetFile yields an empty file name for this
            // response.
            Assert.Equal(string.Empty, fileName);
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Writes the downloaded bytes to the target path, which the read-back compares.
            WebFileSupport.DownloadFile(uri, target);
            Assert.Equal(content, File.ReadAllBytes(target));
            // An http URI is supported and an ftp one is not.
            Assert.True(WebFileSupport.IsUriSchemeSupported(uri));
            Assert.False(WebFileSupport.IsUriSchemeSupported(new Uri("ftp://127.0.0.1/stock.csv")));
        }

        // CMP-2 through C-6: an attachment given by URL takes its name and type from the server; a missing file names its URL.
        [Fact]
        public void UrlAttachmentTakesNameFromServerAndFailsWithItsUrl()
        {
            using var server = new LocalHttpServer((request, response) =>
            {
                // Only the /missing path answers 404; every other path gets 200 with the same four
                // bytes.
                response.StatusCode = request.Url.AbsolutePath == "/missing" ? 404 : 200;
                response.ContentType = "application/pdf";
                return new byte[] { 37, 80, 68, 70 };
            });
            EMail mail = NewEMail("anna@customer.test", "S", "B");

            // The server sends no Content-Disposition here, so manual.pdf must come from the last
            // segment of the URL path, the type from Content-Type, and the size 4 from the four
            // bytes returned.
            EMailAttachment attachment = mail.EMailAttachmentCollection.AddNew(filePath: new Uri(server.BaseUri, "docs/manual.pdf").AbsoluteUri);
            Assert.Equal(("manual.pdf", "application/pdf", 4L), (attachment.FileName, attachment.ContentType, attachment.Size));
            // A 404 makes AddNew throw WebException, and its message is exactly the requested URL.
            var ex = Assert.Throws<WebException>(() => mail.EMailAttachmentCollection.AddNew(filePath: new Uri(server.BaseUri, "missing").AbsoluteUri));
            Assert.Equal(new Uri(server.BaseUri, "missing").ToString(), ex.Message);
        }

        // C-7: an SMS record is saved and read back.
        [Fact]
        public void SMSIsSavedAndFetchedBack()
        {
            SMS sms = SMS.New();
            sms.Recipient = "+420777123456";
            sms.Message = "Your tyres are ready.";
            // Save returns the stored record, whose IDSMS is then used to fetch it.
            sms = sms.Save();

            SMS fetched = SMS.Get(sms.IDSMS);
            Assert.Equal(("+420777123456", "Your tyres are ready."), (fetched.Recipient, fetched.Message));
        }

        // C-7: the rules refuse an empty or malformed recipient and a message over 459 characters.
        [Theory]
        [InlineData("", "Text", "Recipient is required.")]
        [InlineData("call me", "Text", "Recipient is not in the expected format.")]
        [InlineData("+420777123456", "", "Message is required.")]
        [InlineData("+420777123456", "460", "Message can not exceed 459 characters.")]
        public void SMSWithBadFieldIsNotSaved(string recipient, string message, string brokenRule)
        {
            SMS sms = SMS.New();
            sms.Recipient = recipient;
            // The marker 460 is replaced by 460 x characters, one over the 459 limit, which keeps
            // the data row short.
            sms.Message = message == "460" ? new string('x', 460) : message;
            var ex = Assert.Throws<AvalancheException>(() => sms.Save());
            Assert.Contains(": " + brokenRule, ex.Message);
        }

        /// <summary>
        /// Enables sending and points the provider, credentials and URL at the local gateway; allow
        /// set to false keeps the gateway settings but turns sending off.
        /// </summary>
        private static void UseSmsGateway(LocalHttpServer gateway, bool allow = true)
        {
            Config.Set("SMSAllow", allow ? "true" : "false");
            Config.Set("SMSProviderCode", SMSBranaCZProvider.ProviderCode);
            Config.Set("SMSLogin", "velvito");
            Config.Set("SMSPassword", "secret");
            Config.Set("SMSBranaCZUrl", new Uri(gateway.BaseUri, "smsconnect/http.php").ToString());
        }

        private static void StopUsingSmsGateway()
        {
            // Only the allow flag and the URL are cleared; provider code, login and password stay
            // set.
            Config.Set("SMSAllow", null);
            Config.Set("SMSBranaCZUrl", null);
        }

        // C-7: the SMS reaches the gateway as its XML request, signed with the password, time and salt.
        [Fact]
        public void SMSReachesGatewayAsXmlRequest()
        {
            using LocalHttpServer gateway = LocalHttpServer.Answering("text/xml", "<result><err>0</err></result>");
            UseSmsGateway(gateway);
            try
            {
                // The note contains an ampersand and angle brackets so the test can check that
                // they are escaped in the XML body.
                SMSSupport.SendSMS(new Dictionary<string, object> { { "NUM", "+420777123456" }, { "NOTE", "Tyres & wheels <ready>" } });
            }
            finally
            {
                // Runs in finally so the settings are cleared even if sending throws.
                StopUsingSmsGateway();
            }

            LocalRequest request = Assert.Single(gateway.Requests);
            // The request is a POST to the configured path, with the action and login passed in
            // the query string.
            Assert.Equal(("POST", "/smsconnect/http.php", "xml_queue", "velvito"), (request.Method, request.Url.AbsolutePath, request.Query["action"], request.Query["login"]));
            // Exact body expected: one queue with one sms, the ampersand and brackets written as
            // entities.
            Assert.Equal("<queue><sms><number>+420777123456</number><message>Tyres &amp; wheels &lt;ready&gt;</message></sms></queue>", request.Body);
            // The signature is recomputed the same way: UTF-8 bytes of password + time + sul,
            // hashed with MD5 and written as lower-case hex; for time T and salt S the hashed text
            // is secretTS.
            string expectedAuth = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("secret" + request.Query["time"] + request.Query["sul"]))).ToLowerInvariant();
            // The salt sent in sul is 50 characters long.
            Assert.Equal(50, request.Query["sul"].Length);
            Assert.Equal(expectedAuth, request.Query["auth"]);
        }

        // C-7: a gateway error code comes back as an exception with the code's text; SMSAllow off sends nothing.
        [Theory]
        [InlineData("9", "9 nedostatečný kredit")]
        public void GatewayErrorCodeComesBackAsException(string code, string message)
        {
            using LocalHttpServer gateway = LocalHttpServer.Answering("text/xml", $"<result><err>{code}</err></result>");
            UseSmsGateway(gateway);
            try
            {
                // A response whose err element holds 9 makes SendSMS throw with the code followed
                // by its text.
                var ex = Assert.Throws<AvalancheException>(() => SMSSupport.SendSMS(SMSBranaCZProvider.ProviderCode, "+420777123456", "Hi", "velvito", "secret"));
                Assert.Equal(message, ex.Message);
                // With SMSAllow false the same call returns without contacting the gateway, as the
                // single request counted below confirms.
                UseSmsGateway(gateway, allow: false);
                SMSSupport.SendSMS(SMSBranaCZProvider.ProviderCode, "+420777123456", "Hi", "velvito", "secret");
            }
            finally
            {
                StopUsingSmsGateway();
            }
            Assert.Single(gateway.Requests);
        }

        // C-8: two new templates, one including the other, are saved; the dial expands the include, the direct list keeps it.
        [Fact]
        public void MessageTemplatesAreSavedAndIncludesExpanded()
        {
            // Templates are saved to a shared store, so a GUID suffix keeps their names unique
            // across runs.
            string suffix = Guid.NewGuid().ToString("N");
            // Result blocks until the asynchronous load finishes.
            MessageTemplateCollection templates = MessageTemplateCollection.GetObjAsync().Result;
            var signature = (MessageTemplate)templates.GetNewEntry();
            signature.TemplateName = "Signature " + suffix;
            signature.IDLanguage = 1;
            signature.EmailHtmlMessage = "<p>Regards</p>";
            var notice = (MessageTemplate)templates.GetNewEntry();
            notice.TemplateName = "Notice " + suffix;
            notice.IDLanguage = 1;
            notice.EmailSubject = "Notice";
            // The include marker names the other template; the direct list returns this text
            // unchanged.
            notice.EmailHtmlMessage = "<p>Hello</p>[@#Include Signature " + suffix + "@]";
            notice.MessageTemplateAttachmentCollection.AddNew().Url = "http://127.0.0.1/terms.pdf";
            // One Save on the collection stores both new templates and the attachment row.
            templates.Save();

            // Reloaded, and the template is found by its unique name to get its stored ID.
            MessageTemplate direct = MessageTemplateCollection.GetObjAsync().Result.Single(t => t.TemplateName == "Notice " + suffix);
            Assert.Equal("<p>Hello</p>[@#Include Signature " + suffix + "@]", direct.EmailHtmlMessage);
            Assert.Equal(new[] { "http://127.0.0.1/terms.pdf" }, MessageTemplateAttachmentCollection.Get(direct.ID).Select(a => a.Url));
            // The collection loaded by this name returns the entry with the include marker
            // replaced by the included template's HTML, which gives Hello followed by Regards.
            MessageTemplate expanded = MessageTemplateCollection.Get("MessageTemplateDialX").GetEntry("ID", direct.ID);
            Assert.Equal("<p>Hello</p><p>Regards</p>", expanded.EmailHtmlMessage);
        }

        // C-8: a template without a name, or an attachment without a URL, is refused.
        [Fact]
        public void MessageTemplateWithoutNameOrAttachmentUrlIsNotSaved()
        {
            MessageTemplateCollection templates = MessageTemplateCollection.GetObjAsync().Result;
            var template = (MessageTemplate)templates.GetNewEntry();
            template.IDLanguage = 1;
            // The first Save fails only on the missing name; the rule text ends the message.
            Assert.EndsWith(": Name is required.", Assert.Throws<AvalancheException>(() => templates.Save()).Message);
            template.TemplateName = "Unsaved " + Guid.NewGuid().ToString("N");
            // An attachment row added without a URL fails its own rule on the next Save.
            template.MessageTemplateAttachmentCollection.AddNew();
            Assert.EndsWith(": Attachment URL is required.", Assert.Throws<AvalancheException>(() => templates.Save()).Message);
        }

        // C-8: the object's message definition is found and its template rendered with the object's data.
        [Fact]
        public void ObjectMessageViewRendersTemplateWithObjectData()
        {
            // The lookup by object type, branch and message code must yield exactly one
            // definition, linked to the host's ready template.
            ObjectMessage definition = Assert.Single(ObjectMessageCollection.Get(Host.IDObjectTypeOrder, Host.IDBranch, 1, false, Host.ObjectMessageCodeReady, 1));
            Assert.Equal(Host.IDMessageTemplateOrderReady, definition.MessageTemplate.ID);

            // Both objects have DocNumber, and the expected text uses the first object's value
            // while Name comes from the second, so for a field present in both, the earlier object
            // wins.
            object[] data = { new { DocNumber = "OV-2026-7" }, new { Name = "Anna", DocNumber = "ignored" } };
            ObjectMessageView view = ObjectMessageView.Get(Host.IDObjectTypeOrder, Host.IDBranch, 1, false, Host.ObjectMessageCodeReady, 1, data);
            Assert.True(view.IsFetched);
            Assert.Equal("Order OV-2026-7 is ready", view.EmailSubject);
            Assert.Equal("<p>Dear Anna, your order OV-2026-7 is ready.</p><p>Tyre service</p>", view.EmailHtmlMessage);
            Assert.Equal("Objednavka OV-2026-7 je pripravena.", view.SmsMessage);

            // An unknown code gives a view with IsFetched false instead of throwing.
            Assert.False(ObjectMessageView.Get(Host.IDObjectTypeOrder, Host.IDBranch, 1, false, "NO-SUCH-CODE", 1, data).IsFetched);
        }

        /// <summary>
        /// Saves a new contact person with a fixed birth date and returns the contact ID assigned
        /// on save.
        /// </summary>
        private static int NewCustomer(string firstName, string lastName)
        {
            ContactPerson person = ContactPerson.New();
            person.FirstName = firstName;
            person.LastName = lastName;
            (person.BornYear, person.BornMonth, person.BornDay) = (1980, 5, 17);
            return person.Save().IDContact;
        }

        /// <summary>
        /// Parameters shared by both message kinds; MessageTemplateObject supplies the values for
        /// the template's placeholders.
        /// </summary>
        private static ParameterMap MessageParameters(int idCustomer, object templateObject)
        {
            return new ParameterMap
            {
                { "EMailAddrTo", "anna@customer.test" }, { "SMSRecipient", "+420777123456" }, { "MessageTemplateObject", templateObject },
                { "IDCustomer", idCustomer }, { "IDOwnerCompany", Host.IDOwner }
            };
        }

        /// <summary>Sends the customer a message about the object through the B2C API (C-9).</summary>
        private static void SendCustomerMessage(int idCustomer, int idObject)
        {
            ObjectMessageSend message = ObjectMessageSend.New(Host.IDObjectTypeOrder, 1, false, Host.ObjectMessageCodeReady, 1);
            ParameterMap parameters = MessageParameters(idCustomer, new { Name = "Anna", DocNumber = "OV-9" });
            parameters.Add("IDObject", idObject);
            message.Init(parameters);
            message.Send();
        }

        /// <summary>A message to the customer about the order of that number (C-9), ready to send.</summary>
        private static OrderOutMessageSend OrderMessage(int idCustomer, int idDoc, string name, string docNumber)
        {
            OrderOutMessageSend message = OrderOutMessageSend.New(Host.IDObjectTypeOrder, 1, false, Host.ObjectMessageCodeReady, 1);
            ParameterMap parameters = MessageParameters(idCustomer, new { Name = name, DocNumber = docNumber });
            // Both IDDoc and DocNumber are set; the history tests expect this number as the
            // operations' ticket source.
            parameters.Add("IDDoc", idDoc);
            parameters.Add("DocNumber", docNumber);
            message.Init(parameters);
            return message;
        }

        // C-9 + C-10: a customer message goes to the B2C API; its operations then show in the customer's B2C history, those
        // about the customer's order under the order's number (the source of the order message's ticket).
        [Fact]
        public void CustomerMessageIsPostedAndShowsInHistory()
        {
            int idCustomer = NewCustomer("Anna", "Novak");
            // The customer role is set before saving so the order belongs to the new customer;
            // Save returns the stored order with its IDDoc.
            OrderOut order = OrderOut.New(10013, Host.IDBranch, Host.IDOwner, 10);
            order.DocContactRoleCustomer.IDContact = idCustomer;
            int idDoc = ((OrderOut)order.Save()).IDDoc;
            SendCustomerMessage(idCustomer, idDoc);

            // The client keeps the messages posted to it, and the last one is the send just made.
            var posted = ContactClient.GetPostedCustomerMessages().Last();
            // B2BID carries the customer ID as a string.
            Assert.Equal((idCustomer.ToString(), "Anna", "Novak"), (posted.CustomerBasic.B2BID, posted.CustomerBasic.FirstName, posted.CustomerBasic.LastName));
            Assert.Equal(("Order OV-9 is ready", "service@velvito.test"), (posted.EmailMessage.Subject, posted.EmailMessage.Sender));
            Assert.Equal("Objednávka OV-9 je připravena.", posted.SMSMessage.Message);

            OrderMessage(idCustomer, idDoc, "Anna", "OV-9").Send();
            // The second customer message refers to an object ID that is 9000 above the customer
            // ID and is not the order created here.
            SendCustomerMessage(idCustomer, 9000 + idCustomer);

            // History for this customer restricted to this order: two operations, one e-mail and
            // one SMS.
            ContactB2COperationLog log = ContactB2COperationLog.Get(idCustomer, idDoc);
            Assert.Equal(new[] { "EMAIL.SEND", "SMS.SEND" }, log.OperationInfoCollection.Select(o => o.OperationTypeCode).OrderBy(c => c));
            Assert.All(log.OperationInfoCollection, o => Assert.Equal(("Order ready", "OV-9"), (o.Description, o.TicketSource)));
            // With int.MinValue as the second argument four operations come back; sorted, the two
            // empty ticket sources come before the two carrying OV-9.
            Assert.Equal(new[] { "", "", "OV-9", "OV-9" }, ContactB2COperationLog.Get(idCustomer, int.MinValue).OperationInfoCollection.Select(o => o.TicketSource).OrderBy(s => s));
            int idOperation = log.OperationInfoCollection.First().IDOperation;
            // Executing the command for a logged operation returns that same operation's ID.
            Assert.Equal(idOperation, B2COperationCommand<BRATEREX.B2C.Contracts.Common.Operation>.ExecuteAsync(idOperation, "TYRESERVICE", string.Empty).Result.IDOperation);
        }

        // C-9 + C-10: an order message opens a ticket; the order's B2C history reads the ticket's operations.
        [Fact]
        public void OrderMessageOpensTicketAndShowsInOrderHistory()
        {
            int idCustomer = NewCustomer("Petr", "Dvorak");
            // A document ID derived from the customer ID, unique per customer; no order is saved
            // under it.
            int idDoc = 700000 + idCustomer;
            OrderOutMessageSend message = OrderMessage(idCustomer, idDoc, "Petr", "OV-10");
            message.Send();

            var posted = SaleClient.GetPostedOrderMessages().Last();
            // The first message for the order is posted without a ticket ID.
            Assert.Equal((idDoc.ToString(), (int?)null), (posted.B2BID, posted.TicketID));
            OrderOutB2COperationLog log = OrderOutB2COperationLog.Get(idDoc);
            Assert.Equal(new[] { "EMAIL.SEND", "SMS.SEND" }, log.OperationInfoCollection.Select(o => o.OperationTypeCode).OrderBy(c => c));

            // The second send carries a ticket ID, and the order history grows to four operations.
            message.Send();
            Assert.NotNull(SaleClient.GetPostedOrderMessages().Last().TicketID);
            Assert.Equal(4, OrderOutB2COperationLog.Get(idDoc).OperationInfoCollection.Count);
        }

        // CO-2: a Slovak company is filled from Finstat, asked on a server on this machine with the signed request.
        [Fact]
        public void SlovakCompanyIsFilledFromFinstat()
        {
            using LocalHttpServer finstat = LocalHttpServer.Answering("application/json",
                "{\"Ico\":\"35757442\",\"Name\":\"Pneu Slovakia a.s.\",\"Dic\":\"2021460000\",\"IcDPH\":\"SK2021460000\",\"Street\":\"Hlavná\"," +
                "\"StreetNumber\":\"5\",\"ZipCode\":\"04001\",\"City\":\"Košice\",\"LegalFormCode\":\"121\",\"SkNaceCode\":\"45200\",\"SkNaceText\":\"Oprava vozidiel\"}");
            // Turns the company lookup on and points it at the local server with test keys; the
            // key settings are not cleared afterwards.
            Config.Set("FinstatEnabled", "true");
            Config.Set("FinstatApiUrl", new Uri(finstat.BaseUri, "api").ToString());
            Config.Set("FinstatApiKey", "key1");
            Config.Set("FinstatPrivateKey", "private1");
            ContactCompanyARES company;
            try
            {
                company = ContactCompanyARES.Get(185, "35757442", null);
            }
            finally
            {
                // Runs in finally so lookup is turned off and the URL cleared even if Get throws.
                Config.Set("FinstatEnabled", null);
                Config.Set("FinstatApiUrl", null);
            }

            Assert.True(company.SuccesfullyLoaded);
            // NumTax is taken from Dic, and IDLegalForm from the legal form code as a number.
            Assert.Equal(("Pneu Slovakia a.s.", "Hlavná", "Košice", "2021460000", 121), (company.Name, company.Street, company.City, company.NumTax, company.IDLegalForm));
            // The line of business begins with the activity code, a space and its text.
            Assert.StartsWith("45200 Oprava vozidiel", company.LineOfBusiness);
            LocalRequest request = Assert.Single(finstat.Requests);
            Assert.Equal("/api/detail.json", request.Url.AbsolutePath);
            // The body is form-encoded, so it is parsed like a query string to read the fields.
            var form = System.Web.HttpUtility.ParseQueryString(request.Body);
            Assert.Equal(("35757442", "key1"), (form["ico"], form["apiKey"]));
            // The hash is 64 lower-case hex characters, the length of a 256-bit digest written in
            // hex.
            Assert.Matches("^[0-9a-f]{64}$", form["Hash"]);
        }
    }
}
