namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a superannuation payroll category's contribution is based on.
    /// </summary>
    public enum PayrollCategorySuperannuationContributionType
    {
        Undefined,
        GrossAmount,
        SuperBalance,
        BasicEarnings,
        OrdinaryTimeEarnings,
        LifeTimeHealthCoverExemptionCard,
        LifeTimeHealthCoverExemptionCardAndDisabilityExemption,
        SalaryEarnings
    }
}
