namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The period of a superannuation payroll category's limit.
    /// </summary>
    public enum PayrollCategorySuperannuationLimitAccrualPeriod
    {
        Undefined,
        PerPayPeriod,
        Daily,
        Weekly,
        Quarterly,
        Annual
    }
}
