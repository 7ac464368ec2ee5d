using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions.UserManagement
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Position of the first item equal to <paramref name="item"/>, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            var index = 0;
            foreach (var element in source)
            {
                if (EqualityComparer<T>.Default.Equals(element, item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }
    }
}
