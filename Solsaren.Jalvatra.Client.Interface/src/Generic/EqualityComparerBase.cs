using System.Collections.Generic;

namespace Solsaren.Jalvatra.Generic
{
    /// <summary>
    /// Compares two items by the properties a derived comparer names. Null items are handled here,
    /// so PropertyEquals and GetPropertyHashCode only ever see items that are set.
    /// </summary>
    public abstract class EqualityComparerBase<T> : IEqualityComparer<T>
    {
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return PropertyEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj is null ? 0 : GetPropertyHashCode(obj);
        }

        protected abstract bool PropertyEquals(T x, T y);

        protected abstract int GetPropertyHashCode(T obj);
    }
}
