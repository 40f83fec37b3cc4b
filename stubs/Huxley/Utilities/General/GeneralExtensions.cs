// Stand-in for Huxley's general utility extensions: whether a value is one of the given values.
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities.General
{
    public static class GeneralExtensions
    {
        public static bool In<T>(this T value, params T[] values) => values != null && values.Contains(value, EqualityComparer<T>.Default);
    }
}
