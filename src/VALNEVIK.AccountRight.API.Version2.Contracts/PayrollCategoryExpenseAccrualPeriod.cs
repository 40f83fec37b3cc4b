namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The period an employer expense payroll category is calculated over.
    /// </summary>
    public enum PayrollCategoryExpenseAccrualPeriod
    {
        Undefined,
        Weekly,
        Monthly,
        Annual
    }
}
