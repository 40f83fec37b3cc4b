namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The period a deduction payroll category is calculated over.
    /// </summary>
    public enum PayrollCategoryDeductionAccrualPeriod
    {
        Undefined,
        Daily,
        Weekly,
        Monthly,
        Annual
    }
}
