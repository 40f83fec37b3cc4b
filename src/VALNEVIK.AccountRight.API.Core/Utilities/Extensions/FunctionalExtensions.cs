using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    public static class FunctionalExtensions
    {
        /// <summary>
        /// Returns the selector's result on the source, or the default of <typeparamref name="TResult"/> when the source is null.
        /// </summary>
        public static TResult Maybe<T, TResult>(this T source, Func<T, TResult> selector)
        {
            return source == null ? default(TResult) : selector(source);
        }

        /// <summary>
        /// The three sequences one after the other; a null second or third sequence adds nothing.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, IEnumerable<T> second, IEnumerable<T> third)
        {
            return Enumerable.Concat(first, second ?? Enumerable.Empty<T>()).Concat(third ?? Enumerable.Empty<T>());
        }

        /// <summary>
        /// Returns the selector's result on the source, or <paramref name="defaultValue"/> when the source is null.
        /// </summary>
        public static TResult Maybe<T, TResult>(this T source, Func<T, TResult> selector, TResult defaultValue)
        {
            return source == null ? defaultValue : selector(source);
        }

        /// <summary>
        /// Returns the selector's result on the source, or the fallback's result when the source is null.
        /// (The fallback is an in parameter so that a null literal default binds to the overload above.)
        /// </summary>
        public static TResult Maybe<T, TResult>(this T source, Func<T, TResult> selector, in Func<TResult> fallback)
        {
            if (source != null)
            {
                return selector(source);
            }

            return fallback == null ? default(TResult) : fallback();
        }

        /// <summary>
        /// Runs the action on the source unless the source is null; returns the source.
        /// </summary>
        public static T Do<T>(this T source, Action<T> action)
        {
            if (source != null)
            {
                action(source);
            }

            return source;
        }

        /// <summary>
        /// Hands the source to the function and returns its result, so that a step can be written inside a chain of calls.
        /// </summary>
        public static TResult Call<T, TResult>(this T source, Func<T, TResult> function)
        {
            return function(source);
        }

        /// <summary>
        /// The source, or the fallback's value when the source is null.
        /// </summary>
        public static T IfNull<T>(this T source, Func<T> fallback) where T : class
        {
            return source ?? fallback();
        }

        /// <summary>
        /// Hands the source to the action when it is not null.
        /// </summary>
        public static void MapIfNotNull<T>(this T source, Action<T> action) where T : class
        {
            if (source != null)
                action(source);
        }

        /// <summary>
        /// The item as a sequence of one.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// True when the sequence is null or holds nothing.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// The value stored under the key, or the default of <typeparamref name="TValue"/> when there is none.
        /// </summary>
        public static TValue GetValueElseDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary != null && dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        /// <summary>
        /// The selector's result for each element of the source.
        /// </summary>
        /// <summary>
        /// The list held under the key, or a new empty list when the dictionary holds none.
        /// </summary>
        public static List<TValue> GetListFromDictionaryOrEmpty<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var list) ? list : new List<TValue>();
        }

        public static IEnumerable<TResult> Map<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            return source.Select(selector);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void EnsureArgumentNotNull<T>(this T argument, string argumentName) where T : class
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
