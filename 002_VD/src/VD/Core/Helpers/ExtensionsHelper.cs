using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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
