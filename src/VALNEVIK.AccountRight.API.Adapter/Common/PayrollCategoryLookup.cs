/*
 * Extends the basic lookup with a payroll category's type, wage settings and pay rate values; the
 * numeric and rate members are nullable.
 */
using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class PayrollCategoryLookup : Lookup, IPayrollCategoryLookup
    {
        public PayrollCategoryType Type { get; set; }

        public int? WageType { get; set; }

        public int? CalculationBasis { get; set; }

        public bool IsSystem { get; set; }

        public decimal? RegularRateMultiplier { get; set; }

        public decimal? FixedHourlyPayRate { get; set; }

        public HourlyWagesPayRate? PayRate { get; set; }
    }
}
