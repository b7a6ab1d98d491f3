// Stand-in for the AvalancheX framework (not available): the stored-procedure gateway and transaction scopes,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.5).
using System;

namespace AvalancheX.Data
{
    /// <summary>Runs stored procedures. The implementation registered by default is the in-memory MemoryDatabase.</summary>
    public interface IPersister
    {
        /// <summary>Runs a procedure; output entries of <paramref name="map"/> get the values the procedure produced.</summary>
        void Execute(string procedureName, DataMap map, int timeout = -1, bool enableRuleProcessing = false, bool raiseError = false, bool executeReader = false, bool doNotWaitForResult = false);

        /// <summary>Runs a procedure and returns its rows, each holding the asked columns (all columns when none are asked).</summary>
        DataMap[] Fetch(string commandText, DataMapping[] selectColumns, DataMap primaryKeyDataMap, int timeout = -1);

        /// <summary>As Fetch, with a command type: "Text" runs <paramref name="commandText"/> as SQL text.</summary>
        DataMap[] Fetch(string commandText, string commandType, DataMapping[] selectColumns, DataMap primaryKeyDataMap, int timeout = -1);
    }

    public interface ITransactionScope : IDisposable
    {
        void Complete();
    }

    public interface ITransactionScopeFactory
    {
        /// <summary>A new scope; what is written inside is kept only when Complete() is called before Dispose().</summary>
        ITransactionScope Create();
    }
}
