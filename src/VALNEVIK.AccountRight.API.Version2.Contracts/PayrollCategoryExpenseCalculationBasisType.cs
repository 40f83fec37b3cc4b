namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How an employer expense payroll category is calculated.
    /// </summary>
    public enum PayrollCategoryExpenseCalculationBasisType
    {
        Undefined,
        FlatAmount,
        HoursWorked,
        CategoryBalance = HoursWorked,
        FixedDollars = FlatAmount
    }
}
