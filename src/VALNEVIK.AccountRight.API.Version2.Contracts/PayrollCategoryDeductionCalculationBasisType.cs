namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a deduction payroll category is calculated.
    /// </summary>
    public enum PayrollCategoryDeductionCalculationBasisType
    {
        Undefined,
        FlatRateFromHourly,
        FlatRateFromQuantity,
        FlatRateFromBaseRate,
        PercentageOfPayrollCategory = FlatRateFromBaseRate,
        FixedDollarsOfHoursWorked = FlatRateFromHourly
    }
}
