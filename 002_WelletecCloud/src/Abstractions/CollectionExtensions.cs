using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Cloud.Abstractions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Splits the items into consecutive groups of at most <paramref name="size"/> items.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            return source.Chunk(size);
        }

        public static T MaxOrDefault<T>(this IEnumerable<T> source)
        {
            return source.Any() ? source.Max() : default;
        }

        public static T MinOrDefault<T>(this IEnumerable<T> source)
        {
            return source.Any() ? source.Min() : default;
        }

        /// <summary>
        /// Copies the items at once, so the caller reads a snapshot that later changes do not touch.
        /// </summary>
        public static IReadOnlyList<T> MaterializeSource<T>(this IEnumerable<T> source)
        {
            return source.ToArray();
        }

        /// <summary>
        /// The one item that matches; throws when none or several match.
        /// </summary>
        public static T SingleElement<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Single(predicate);
        }
    }
}
