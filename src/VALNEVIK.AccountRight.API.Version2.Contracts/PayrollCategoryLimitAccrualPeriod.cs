namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The period of a payroll category's limit.
    /// </summary>
    public enum PayrollCategoryLimitAccrualPeriod
    {
        Undefined,
        PerPayPeriod,
        Daily,
        Weekly,
        Annual
    }
}
