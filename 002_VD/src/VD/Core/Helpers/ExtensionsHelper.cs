using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VD.Core.Enums;

namespace VD.Core.Helpers
{
    public static class ExtensionsHelper
    {
        /// <summary>
        /// Indexes from the end without copying; changing the list while iterating gives undefined
        /// results.
        /// </summary>
        public static IEnumerable<T> FastReverse<T>(this IList<T> items)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                yield return items[i];
            }
        }

        /// <summary>
        /// A length in seconds as "hh:mm:ss": 312 gives "00:05:12".
        /// </summary>
        public static string GetDuration(this int seconds)
        {
            return Utils.GetDuration(seconds);
        }

        /// <summary>
        /// The stream quality just above the level, as Utils.NextQualityLevel gives it.
        /// </summary>
        public static int NextQualityLevel(this VideoQuality quality)
        {
            return Utils.NextQualityLevel(quality);
        }

        public static bool HasItems(this IEnumerable enumerable)
        {
            if (enumerable == null) return false;
            // Stops at the first element, so only one item is enumerated.
            return enumerable.Cast<object>().Any();
        }

        /// <summary>
        /// С помощью функции вычисляет список всех элементов последовательности и возвращает их в виде одной последовательности
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> sequence, Func<T, IEnumerable<T>> childFetcher)
        {
            // Breadth-first: a queue yields roots first, then each level; for roots A,B with child
            // A1 the order is A,B,A1. A cycle never ends, and a null children result counts as no
            // children.
            var itemsToYield = new Queue<T>(sequence);

            while (itemsToYield.Count > 0)
            {
                var item = itemsToYield.Dequeue();
                yield return item;
                var children = childFetcher(item);
                if (children != null)
                {
                    foreach (var child in children)
                    {
                        itemsToYield.Enqueue(child);
                    }
                }
            }
        }
    }
}
