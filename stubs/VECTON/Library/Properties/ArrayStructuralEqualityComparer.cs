// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
using System.Collections.Generic;

namespace VECTON.Library.Properties
{
    /// <summary>
    /// Compares two arrays element by element.
    /// </summary>
    public class ArrayStructuralEqualityComparer<T>
    {
        /// <summary>
        /// True when both are null, or both have the same length and equal elements in the same
        /// order.
        /// </summary>
        public bool Equals(T[] x, T[] y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.Length != y.Length)
                return false;

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < x.Length; i++)
            {
                if (!comparer.Equals(x[i], y[i]))
                    return false;
            }
            return true;
        }
    }
}
