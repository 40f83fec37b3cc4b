// Stand-in for Huxley's date and payroll utilities.
using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        /// <summary>Today's date on the client's (this machine's) clock.</summary>
        public static DateTime TodayForClient() => DateTime.Today;

        /// <summary>Today's date on the services' clock.</summary>
        public static readonly Func<DateTime> TodayForServices = () => DateTime.Today;

        /// <summary>The payroll year (1 July to 30 June) of the date, named by the calendar year it ends in.</summary>
        public static int GetPayrollYear(DateTime date) => date.Month >= 7 ? date.Year + 1 : date.Year;
    }

    public static class PayrollUtility
    {
        /// <summary>The number of pays a year of a pay frequency (FrequencyOfPay: 1 weekly ... 5 daily).</summary>
        public static int NumberOfPaysPerYear(int payFrequency)
        {
            switch (payFrequency)
            {
                case 2: return 26;
                case 3: return 12;
                case 4: return 4;
                case 5: return 260;
                default: return 52;
            }
        }
    }
}
