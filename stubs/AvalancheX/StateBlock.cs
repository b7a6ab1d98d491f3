// Stand-in for the AvalancheX framework (not available): an enter/exit block for `using`, written from the callers
// in src/ (see ../shared/reference/avalanchex-api.md §4.1).
using System;

namespace AvalancheX
{
    /// <summary>Runs <c>enter</c> now and <c>exit</c> once on Dispose.</summary>
    public sealed class StateBlock : IDisposable
    {
        private Action _exit;

        public StateBlock(Action enter, Action exit)
        {
            enter?.Invoke();
            _exit = exit;
        }

        public void Dispose()
        {
            Action exit = _exit;
            _exit = null;
            exit?.Invoke();
        }
    }
}
