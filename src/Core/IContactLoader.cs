/*
 * Creates contacts of a given object type, either as new instances or through a returned
 * asynchronous function that loads one by an integer key.
 */
namespace VELVITO.Library.Core
{
    using System;
    using System.Security;
    using System.Threading.Tasks;
    using AvalancheX;

    public interface IContactLoader
    {
        Func<int, Task<Contact>> GetGetAsyncFactory(int idObjectType);

        Contact New(int idObjectType);
    }
}
