// Stand-in for Huxley's collection utilities: an action on each item of an array.
using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class CollectionUtility
    {
        public static void ForEach<T>(this T[] items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
