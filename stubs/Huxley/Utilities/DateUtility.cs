// Stand-in for Huxley's date utilities.
using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        /// <summary>Today's date on the client's (this machine's) clock; a function, which callers invoke as a method or with Invoke().</summary>
        public static readonly Func<DateTime> TodayForClient = () => DateTime.Today;
    }
}
