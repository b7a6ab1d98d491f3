using System.Net;
using System.Net.Sockets;
using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>Port of the SMTP server on this machine that the e-mail server entry LOCAL names (free when the host started).</summary>
        public static int SmtpPort { get; private set; }

        /// <summary>Message templates of the example: an order-ready message and the footer it includes.</summary>
        public const int IDMessageTemplateOrderReady = 1, IDMessageTemplateFooter = 2;

        /// <summary>Object type and code of the per-object message definition that offers the order-ready template.</summary>
        public const int IDObjectTypeOrder = 30;
        public const string ObjectMessageCodeReady = "READY";

        /// <summary>Mail servers, message templates and per-object messages.</summary>
        static partial void FillCommunication(MemoryDatabase db)
        {
            SmtpPort = FreeLoopbackPort();
            Row(db, "Dial", ("Code", "EMailServerX"), ("BOType", "VELVITO.Library.Common.EMailServerDial"));
            Row(db, "EMailServerX", ("ID", 1), ("Code", "LOCAL"), ("Name", "SMTP server on this machine"), ("URL", "127.0.0.1:" + SmtpPort),
                ("AuthType", "NONE"), ("AuthParam1", ""), ("AuthParam2", ""), ("EnableSSL", false));

            // The templates are edited as the table MessageTemplate (pMessageTemplate_IU), which the code list also reads.
            Row(db, "Dial", ("Code", "MessageTemplateDialX"), ("BOType", "VELVITO.Library.Common.MessageTemplateCollection"));
            Row(db, "DialTable", ("Code", "MessageTemplateDialX"), ("Table", "MessageTemplate"));
            Row(db, "MessageTemplate", ("IDMessageTemplate", IDMessageTemplateOrderReady), ("Name", "Order ready"), ("IDLanguage", 1),
                ("EmailSubject", "Order [@DocNumber@] is ready"),
                ("EmailHtmlMessage", "<p>Dear [@Name@], your order [@DocNumber@] is ready.</p>[@#Include Footer@]"),
                ("EmailTextMessage", "Dear [@Name@], your order [@DocNumber@] is ready."),
                ("SmsMessage", "Objednávka [@DocNumber@] je připravena."));
            Row(db, "MessageTemplate", ("IDMessageTemplate", IDMessageTemplateFooter), ("Name", "Footer"), ("IDLanguage", 1),
                ("EmailHtmlMessage", "<p>Tyre service</p>"));

            Row(db, "ObjectMessage", ("IDObjectMessage", 1), ("IDObjectType", IDObjectTypeOrder), ("IDOwner", IDBranch), ("IDProject", 1),
                ("IsSystem", false), ("Code", ObjectMessageCodeReady), ("IDLanguage", 1), ("IDMessageTemplate", IDMessageTemplateOrderReady),
                ("MessageTemplateName", "Order ready"), ("SendEmail", true), ("SendSms", true), ("EmailSender", "service@velvito.test"),
                ("EmailSenderName", "Tyre service"), ("Sort", 1));
        }

        private static int FreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
