namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The period an entitlement payroll category accrues over.
    /// </summary>
    public enum PayrollCategoryEntitlementAccrualPeriod
    {
        Undefined,
        Weekly,
        Monthly,
        Annual
    }
}
