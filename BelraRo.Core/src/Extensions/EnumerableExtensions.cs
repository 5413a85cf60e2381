using System;
using System.Collections.Generic;

namespace BelraRo.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Keeps the first item for each key, in source order (netstandard2.0 has no DistinctBy).
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var keys = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (keys.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }
}
