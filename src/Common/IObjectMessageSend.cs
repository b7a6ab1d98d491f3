/*
 * Contract for a message with e-mail and SMS parts that is initialized from a parameter map and
 * sent either synchronously or asynchronously.
 */
namespace VELVITO.Library.Common
{
    using System.Threading.Tasks;
    using AvalancheX;

    public interface IObjectMessageSend
    {
        bool IsNew { get; }

        bool IsReadOnly { get; set; }

        EMail EMail { get; }

        SMS SMS { get; }

        void Init(ParameterMap parameters);

        void Send();

        System.Threading.Tasks.Task SendAsync();
    }
}
