using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The value of the key, or the fallback's result when the dictionary has no such key.
        /// </summary>
        public static TValue GetValueOr<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> fallback)
        {
            return dictionary != null && dictionary.TryGetValue(key, out var value) ? value : fallback();
        }

        /// <summary>
        /// The elements, or none when the source is null.
        /// </summary>
        public static IEnumerable<T> GetValueOrEmpty<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
