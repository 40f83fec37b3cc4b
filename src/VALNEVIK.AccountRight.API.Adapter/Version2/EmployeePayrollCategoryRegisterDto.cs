/*
 * Holds one register amount together with the calendar month it falls in, which is worked out from
 * a year and a month offset.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class EmployeePayrollCategoryRegisterDto
    {
        public EmployeePayrollCategoryRegisterDto(int year, int monthIdentifier, decimal amount)
        {
            // Months count from July of the year before: year 2020 with month 0 gives 1 July 2019,
            // and month 11 gives 1 June 2020.
            RegisterYearMonth = new DateTime(year - 1, 7, 1).AddMonths(monthIdentifier);
            Amount = amount;
        }

        public DateTime RegisterYearMonth { get; private set; }

        public decimal Amount { get; private set; }
    }
}
