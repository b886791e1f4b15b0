using System.Collections.Generic;
using System.Linq;

namespace Solsaren.Jalvatra
{
    /// <summary>
    /// Adds and removes several items of a collection one at a time, so an ObservableCollection
    /// reports each item it adds or removes. In the root namespace, so every part of the program
    /// finds them without a using.
    /// </summary>
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }

        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Remove(item);
            }
        }

        /// <summary>
        /// Removes every item.
        /// </summary>
        public static void RemoveAll<T>(this ICollection<T> collection)
        {
            foreach (var item in collection.ToList())
            {
                collection.Remove(item);
            }
        }
    }
}
