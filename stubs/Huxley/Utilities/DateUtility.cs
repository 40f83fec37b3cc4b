// Stand-in for Huxley's date utilities.
using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        /// <summary>Today's date on the client's (this machine's) clock.</summary>
        public static DateTime TodayForClient() => DateTime.Today;
    }
}
