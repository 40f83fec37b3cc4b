/*
 * Read-only lookup entry for a payroll category. It gives the category type and whether it is a
 * system category. It also gives an optional wage type, calculation basis, regular rate
 * multiplier, fixed hourly rate and hourly pay rate.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    using System;

    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums.Payroll;

    public interface IPayrollCategoryLookup : ILookup
    {
        PayrollCategoryType Type { get; }
        Nullable<Int32> WageType { get; }
        Nullable<Int32> CalculationBasis { get; }
        Boolean IsSystem { get; }
        Nullable<Decimal> RegularRateMultiplier { get; }
        Nullable<Decimal> FixedHourlyPayRate { get; }
        Nullable<HourlyWagesPayRate> PayRate { get; }
    }
}
