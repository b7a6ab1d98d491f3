/*
 * Exposes a document's flows as a read-only IFlowBiz sequence for enumeration.
 */
using System.Collections.Generic;

namespace VELVITO.Library.Doc
{
    public interface IDocFlow
    {
        IEnumerable<IFlowBiz> FlowCollection { get; }
    }
}
