/*
 * Flags enum whose values can be combined bitwise, with None meaning no issue.
 */
#nullable disable
namespace VELVITO.Library.Common
{
    using System;

    [Flags]
    public enum Issues
    {
        None = 0,
        CurrencyRateNotFound = 1
    }
}
