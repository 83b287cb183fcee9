using System;
using System.Collections.Generic;

namespace CI.Shared
{
    /// <summary>
    /// Compares two items with the given function. The hash code is the same for every item, so
    /// that only the function decides equality.
    /// </summary>
    public class LambdaComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> equals;

        public LambdaComparer(Func<T, T, bool> equals)
        {
            this.equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
