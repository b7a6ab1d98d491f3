/*
 * Marks where a contact location may be used, with each usage on its own bit.
 */
using System;

namespace VELVITO.Library.Store
{
    /// <summary>
    /// The power-of-two values let usages combine, e.g. Store | Sale = 3 and Claim | Transfer = 12,
    /// while None (0) sets no bit.
    /// </summary>
    [Flags]
    public enum ContactLocationUsageFlag
    {
        None=0,
        Store=1,
        Sale=2,
        Claim=4,
        Transfer=8
    }
}
