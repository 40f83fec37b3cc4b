// Stand-in for Huxley's credit terms value object: the due date of a transaction under its terms.
using System;

namespace VALNEVIK.Huxley.BusinessLayer.ValueObjects
{
    public static class TermVO
    {
        /// <summary>
        /// The date a transaction of the date is due under terms of the payment type (the company file's code: 0 cash on
        /// delivery, 1 prepaid, 2 in a number of days, 3 on a day of the month, 4 a number of days after the end of the
        /// month, 5 on a day of the next month) and the number of days (or day of the month).
        /// </summary>
        public static DateTime GetTermsDate(int paymentType, int days, DateTime date)
        {
            date = date.Date;
            switch (paymentType)
            {
                case 2:
                    return date.AddDays(days);
                case 3:
                    var thisMonth = DayOfMonth(date.Year, date.Month, days);
                    return thisMonth >= date ? thisMonth : DayOfMonth(date.AddMonths(1).Year, date.AddMonths(1).Month, days);
                case 4:
                    return new DateTime(date.Year, date.Month, 1).AddMonths(1).AddDays(-1).AddDays(days);
                case 5:
                    var next = date.AddMonths(1);
                    return DayOfMonth(next.Year, next.Month, days);
                default:
                    return date;
            }
        }

        /// <summary>As GetTermsDate for a payment type given as the terms' value.</summary>
        public static DateTime GetTermsDate(VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType paymentType, int days, DateTime date)
            => GetTermsDate(paymentType.Value, days, date);

        /// <summary>As GetTermsDate for a payment type given as any enumeration of the company file's codes.</summary>
        public static DateTime GetTermsDate(Enum paymentType, int days, DateTime date)
            => GetTermsDate(paymentType == null ? 0 : Convert.ToInt32(paymentType), days, date);

        private static DateTime DayOfMonth(int year, int month, int day)
            => new DateTime(year, month, Math.Max(1, Math.Min(day, DateTime.DaysInMonth(year, month))));
    }
}
