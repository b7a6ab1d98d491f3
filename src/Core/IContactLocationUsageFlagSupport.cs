/*
 * Supplies contact location usage flags as ID and text pairs, and the list of IDs for a given flag
 * value.
 */
namespace VELVITO.Library.Core
{
    using System;
    using System.Collections.Generic;
    using AvalancheX;

    public interface IContactLocationUsageFlagSupport
    {
        List<Tuple<int, string>> GetDial();

        List<int> GetList(int usageFlagValue);
    }
}
