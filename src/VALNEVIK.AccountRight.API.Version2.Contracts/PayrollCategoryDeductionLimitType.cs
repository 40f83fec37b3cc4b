namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of limit on a deduction payroll category.
    /// </summary>
    public enum PayrollCategoryDeductionLimitType
    {
        Undefined,
        Percentage,
        FlatRate,
        FlatRateEachPeriod,
        PercentageOfPayrollCategory = Percentage,
        FixedDollars = FlatRate
    }
}
