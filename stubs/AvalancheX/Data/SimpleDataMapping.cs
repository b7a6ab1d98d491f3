// Stand-in for the AvalancheX framework (not available): one-entry helpers for DataMap.Add,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.5).
using System;
using System.Collections.Generic;

namespace AvalancheX.Data
{
    public static class SimpleDataMapping
    {
        /// <summary>An input parameter.</summary>
        public static KeyValuePair<DataMapping, object> Obj(string name, object value)
        {
            return new KeyValuePair<DataMapping, object>(new DataMapping(name), value);
        }

        /// <summary>A typed in/out parameter: its value is written back by the call.</summary>
        public static KeyValuePair<DataMapping, object> Obj(string name, Type type, object value)
        {
            return new KeyValuePair<DataMapping, object>(new DataMapping(name, type), value);
        }
    }
}
