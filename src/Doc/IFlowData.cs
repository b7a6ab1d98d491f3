/*
 * Exposes a flow's id, parent id, document type and store, and asks whether a store id is required
 * for a given target document type.
 */
namespace VELVITO.Library.Doc
{
    public interface IFlowData
    {
        int ID { get; }
        int IDParent { get; }

        int IDDocType { get; }
        int IDStore { get; }

        bool IsIDStoreRequired(int idDocTypeTarget);
    }
}
