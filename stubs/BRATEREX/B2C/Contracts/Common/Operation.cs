// Stand-in for the B2C API contracts (outside library, not available): an operation (a sent e-mail, SMS...) as the
// B2C server reports it, written from src/'s callers (Common/B2COperationInfo.cs, Common/B2COperationCommand.cs).
using System;

namespace BRATEREX.B2C.Contracts.Common
{
    /// <summary>One operation of a B2C task.</summary>
    [Serializable]
    public class Operation
    {
        public int IDOperation { get; set; }

        /// <summary>"EMAIL.SEND", "SMS.SEND" or another code.</summary>
        public string OperationTypeCode { get; set; }

        public DateTime CreateTime { get; set; }

        public string Description { get; set; }

        public int IDState { get; set; }

        public string StateDescription { get; set; }
    }

    /// <summary>An operation that sent an e-mail ("EMAIL.SEND").</summary>
    [Serializable]
    public class OperationEMail : Operation
    {
    }

    /// <summary>An operation that sent an SMS ("SMS.SEND").</summary>
    [Serializable]
    public class OperationSMS : Operation
    {
    }
}
