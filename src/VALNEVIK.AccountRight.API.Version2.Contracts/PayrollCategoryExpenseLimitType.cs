namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of limit on an employer expense payroll category.
    /// </summary>
    public enum PayrollCategoryExpenseLimitType
    {
        Undefined,
        Percentage,
        FlatRate,
        FlatRateEachPeriod,
        CategoryBalance = Percentage,
        FixedDollars = FlatRate
    }
}
