namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The period a superannuation payroll category is calculated over.
    /// </summary>
    public enum PayrollCategorySuperannuationAccrualPeriod
    {
        Undefined,
        PerPayPeriod,
        Daily,
        Weekly,
        Monthly,
        Annual
    }
}
