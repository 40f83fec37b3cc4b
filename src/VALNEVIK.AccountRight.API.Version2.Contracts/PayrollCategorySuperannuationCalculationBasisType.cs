namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a superannuation payroll category is calculated.
    /// </summary>
    public enum PayrollCategorySuperannuationCalculationBasisType
    {
        Undefined,
        FlatAmount,
        FlatRateFromHourly,
        FlatRateFromQuantity,
        FlatRateFromBaseRate,
        CategoryBalance = FlatRateFromBaseRate,
        FixedDollars = FlatAmount
    }
}
