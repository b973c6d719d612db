/*
 * Adds removal helpers to ConcurrentBag, all built on TryTake, which takes an unspecified item
 * rather than one at a position.
 */
using System.Collections.Concurrent;

namespace Types.Extensions.Collections
{
    public static class ConcurrentBagExtensions
    {
        public static void Clear<T>(this ConcurrentBag<T> concurrentBag)
        {
            RemoveNumberOfItems(concurrentBag, concurrentBag.Count);
        }
        /// <summary>
        /// index only gates the take: any value up to Count attempts it, and a larger one returns
        /// true with itemRemoved left default.
        /// </summary>
        public static bool TryRemoveAt<T>(this ConcurrentBag<T> concurrentBag, int index, out T itemRemoved)
        {
            itemRemoved = default;
            if (index <= concurrentBag.Count && !concurrentBag.TryTake(out itemRemoved))
            {
                return false;
            }

            return true;
        }
        public static void RemoveNumberOfItems<T>(this ConcurrentBag<T> concurrentBag, int numberOfItems)
        {
            for (var i = 0; i < numberOfItems; i++)
            {
                TryRemoveAt(concurrentBag, 0, out _);
            }
        }
    }
}
