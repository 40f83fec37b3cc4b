// Stand-in for Huxley's import and export helpers: the index of the first item of a list that matches.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
    public static class ImportExportExtensions
    {
        /// <summary>The index of the first item that matches; -1 for none.</summary>
        public static int FirstIndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (var item in items)
            {
                if (predicate(item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
