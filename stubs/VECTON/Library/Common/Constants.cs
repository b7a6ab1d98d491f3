// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
using System;

namespace VECTON.Library.Common
{
    public static class Constants
    {
        /// <summary>
        /// The open end of a validity range: the last day a SQL Server date can hold.
        /// </summary>
        public static readonly DateTime DateTimeMaxValue = new DateTime(9999, 12, 31);
    }
}
