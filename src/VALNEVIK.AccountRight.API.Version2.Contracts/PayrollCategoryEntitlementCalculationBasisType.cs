namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How an entitlement payroll category accrues.
    /// </summary>
    public enum PayrollCategoryEntitlementCalculationBasisType
    {
        Undefined,
        FlatRateFromHourly,
        FlatRateFromQuantity,
        FlatRateFromBaseRate,
        PercentageOfPayrollCategory = FlatRateFromBaseRate,
        FixedHoursOfHoursWorked = FlatRateFromHourly
    }
}
