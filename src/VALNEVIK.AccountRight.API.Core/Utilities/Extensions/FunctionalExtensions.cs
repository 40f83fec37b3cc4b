using System;
using System.Collections.Generic;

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
