/*
 * Moves an object to the given state ID, synchronously or asynchronously, and returns an integer
 * result in both cases.
 */
#nullable disable
namespace VELVITO.Library.Core
{
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using AvalancheX;
    using AvalancheX.Library;

    public interface IObjectStateUpdate
    {
        int Execute(int idState);

        Task<int> ExecuteAsync(int idState);
    }
}
