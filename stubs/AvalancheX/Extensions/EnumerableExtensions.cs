// Stand-in for the AvalancheX framework (not available): sequence helpers,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10).
using System;
using System.Collections.Generic;

namespace AvalancheX.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Every item of <paramref name="source"/> and, depth first after each item, all its descendants given by <paramref name="children"/>.</summary>
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            if (source == null) yield break;
            foreach (T item in source)
            {
                yield return item;
                foreach (T descendant in Traverse(children(item), children))
                {
                    yield return descendant;
                }
            }
        }
    }
}
