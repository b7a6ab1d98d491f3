// Stand-in for the VECTON B2C contracts (outside library, not available): the e-mail and SMS carried by a B2C
// message, written from src/'s caller (Common/ObjectMessageSendBase.cs).
using System;

namespace VECTON.B2C.Contracts.Common
{
    [Serializable]
    public class EmailMessage
    {
        public string Recipient { get; set; }

        public string Sender { get; set; }

        public string SenderName { get; set; }

        public string CC { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public EmailMessageAttachment[] Attachments { get; set; }
    }

    /// <summary>An attachment: either a link (<see cref="FilePath"/>) or the file's bytes (<see cref="BinaryData"/>).</summary>
    [Serializable]
    public class EmailMessageAttachment
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public byte[] BinaryData { get; set; }
    }

    [Serializable]
    public class SMSMessage
    {
        public string Recipient { get; set; }

        public string Message { get; set; }
    }
}
