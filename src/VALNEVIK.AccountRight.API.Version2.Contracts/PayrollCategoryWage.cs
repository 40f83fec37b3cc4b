/*
 * A wage payroll category: hourly or salary, with an optional overriding wages expense account and
 * the hourly details.
 */
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A wage payroll category.
    /// </summary>
    public class PayrollCategoryWage : PayrollCategory
    {
        /// <summary>
        /// Hourly and WorkHourWage are the same value.
        /// </summary>
        public PayrollCategoryWageType WageType { get; set; }

        public AccountLink OverriddenWagesExpenseAccount { get; set; }

        public HourlyDetails HourlyDetails { get; set; }

        public IList<PayrollCategoryLink> Exemptions { get; set; }
    }
}
