// Stand-in for the AvalancheX framework (not available): SerializationInfo helpers, written from the callers in src/
// (see ../shared/reference/avalanchex-api.md §4.10).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AvalancheX.Data;

namespace AvalancheX.Serialization
{
    public static class SerializationInfoExtensions
    {
        /// <summary>The names stored in a SerializationInfo.</summary>
        public sealed class NameSet
        {
            private readonly HashSet<string> _names;

            internal NameSet(HashSet<string> names)
            {
                _names = names;
            }

            public bool Contains(string name) => _names.Contains(name);
        }

        /// <summary>The stored value as T (converted when it was stored as another type; null gives default(T)).</summary>
        public static T GetValue<T>(this SerializationInfo info, string name)
        {
            object value = info.GetValue(name, typeof(object));
            if (value is T typed) return typed;
            return value == null ? default(T) : (T)ValueConverter.To(value, typeof(T));
        }

        public static NameSet GetNameSet(this SerializationInfo info)
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (SerializationEntry entry in info) names.Add(entry.Name);
            return new NameSet(names);
        }
    }
}
