// Stand-in for the maker's framework, which cannot be had here: ForEach on any sequence.
using System.Collections.Generic;

namespace System.Linq
{
    /// <summary>
    /// ForEach for sequences that are not lists.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each element, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
