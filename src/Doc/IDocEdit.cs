/*
 * Extends a document with read-only customer, supplier and mediator ids.
 */
namespace VELVITO.Library.Doc
{
    public interface IDocEdit: IDoc
    {
        int IDCustomer { get; }
        int IDSupplier { get; }
        int IDMediator { get; }
    }
}
