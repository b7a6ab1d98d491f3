/*
 * Defines a document flow as a child object with an id, a settable amount and status transitions.
 * Each transition (close, open, delete, storno) pairs an Is...able query and a state query with an
 * action method.
 */
using AvalancheX.Business;

namespace VELVITO.Library.Doc
{
    public interface IFlow : IChild
    {
      int ID { get; }

      #region Amounts
      decimal Amount { get; set; }
      #endregion Amounts

      #region Status
      bool IsClosable { get; }
      bool IsClosed { get; }
      void Close();
      bool IsOpenable { get; }
      bool IsOpened { get; }
      void Open();

      bool IsFlowDeletable { get; }
      bool IsFlowDeleted { get; }
      void DeleteFlow();

      bool IsFlowStornable { get; }
      bool IsFlowStorno { get; }
      void StornoFlow();
      #endregion Status
    }
}
