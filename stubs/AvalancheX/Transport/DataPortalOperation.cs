// Stand-in for the AvalancheX framework (not available): which data-portal calls run in the calling process,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.6).
using System;

namespace AvalancheX.Transport
{
    public enum DataPortalOperation
    {
        None,
        Create,
        Fetch,
        AllCalls,
        DataPortalGetOperationName
    }

    /// <summary>Marks data-portal operations that run in the calling process; this stand-in runs every call in process.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RunLocalAttribute : Attribute
    {
        public RunLocalAttribute() : this(DataPortalOperation.AllCalls)
        {
        }

        public RunLocalAttribute(DataPortalOperation op)
        {
            Operation = op;
        }

        public DataPortalOperation Operation { get; }
    }
}
