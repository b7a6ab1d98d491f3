// Stand-in for the B2C API client library (outside library, not available): the object type the code casts to a
// ticket type, written from src/'s caller (Sale/OrderOutB2COperationLog.cs).
namespace BRATEREX.B2C.API
{
    public enum ObjectType
    {
        /// <summary>
        /// The ticket type of a B2C order ticket. Sale/OrderOutB2COperationLog.cs looks the ticket up by this type;
        /// Sale/OrderOutMessageSend.cs creates and finds that same ticket with the type 30.
        /// </summary>
        Task = 30
    }
}
