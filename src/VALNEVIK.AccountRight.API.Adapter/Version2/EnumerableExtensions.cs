using System;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The enumerable extensions the version 2 classes call without importing the API core's: each element given to the action.
    /// </summary>
    internal static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
