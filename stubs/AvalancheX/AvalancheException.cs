// Stand-in for the AvalancheX framework (not available): the framework exception and how it should be reported,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.1).
using System;

namespace AvalancheX
{
    public enum ExceptionReportMode
    {
        None,
        Error,
        Log,
        Silent,
        Suppress,
        Async,
        DisplayToUser,
        Report
    }

    public class AvalancheException : Exception
    {
        public AvalancheException() : this(null, ExceptionReportMode.Error)
        {
        }

        public AvalancheException(string m) : this(m, ExceptionReportMode.Error)
        {
        }

        public AvalancheException(string m, ExceptionReportMode mode) : base(m)
        {
            ReportMode = mode;
        }

        /// <summary>How the caller's UI or log should treat the exception.</summary>
        public ExceptionReportMode ReportMode { get; }
    }
}
