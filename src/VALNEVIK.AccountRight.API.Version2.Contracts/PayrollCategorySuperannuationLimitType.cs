namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of limit on a superannuation payroll category.
    /// </summary>
    public enum PayrollCategorySuperannuationLimitType
    {
        Undefined,
        Percentage,
        FlatRate,
        FlatRateEachPeriod,
        CategoryBalance = Percentage,
        FixedDollars = FlatRate
    }
}
