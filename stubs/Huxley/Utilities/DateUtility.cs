// Stand-in for Huxley's date utilities: today, the financial and payroll years (named by the year they end in) and
// financial periods of a date, a payroll year's first day, a month's last day, and the number of pays a year.
using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        /// <summary>Today's date on the client's (this machine's) clock; a function, which callers invoke as a method or with Invoke().</summary>
        public static readonly Func<DateTime> TodayForClient = () => DateTime.Today;

        /// <summary>The last month of the Australian payroll year (June).</summary>
        private const int LastPayrollMonth = 6;

        /// <summary>Today's date on the services' clock (this machine's).</summary>
        public static readonly Func<DateTime> TodayForServices = () => DateTime.Today;

        public static bool IsOnOrBefore(DateTime date, DateTime other) => date <= other;

        /// <summary>
        /// The financial year of the date (the year its last month falls in) and its period (1 for the first month of the
        /// year, 13 for the year-end adjustments).
        /// </summary>
        public static void GetFinancialYearAndPeriod(DateTime date, bool is13Period, int lastFiscalMonth, int currentFiscalYear, out int year, out int period)
        {
            year = date.Month > lastFiscalMonth % 12 && lastFiscalMonth % 12 != 0 ? date.Year + 1 : date.Year;
            period = is13Period ? 13 : (date.Month - lastFiscalMonth + 11) % 12 + 1;
        }

        /// <summary>The payroll year of the date: July to June, named by the year it ends in.</summary>
        public static int GetPayrollYear(DateTime date) => date.Month > LastPayrollMonth ? date.Year + 1 : date.Year;

        /// <summary>The first day of the payroll year (1 July of the year before the one it is named by).</summary>
        public static DateTime PayrollYearStartDate(int payrollYear) => new DateTime(payrollYear - 1, LastPayrollMonth + 1, 1);

        /// <summary>The last day of the date's month.</summary>
        public static DateTime GetMonthEnd(DateTime date) => new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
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
