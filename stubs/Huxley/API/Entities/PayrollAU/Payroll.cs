// Stand-in for Huxley's payroll enumerations: payroll category types, calculation bases, limits and their periods,
// superannuation contribution bases (numbers of PayrollCategory rows), wage types and hourly pay rates.
namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    /// <summary>
    /// The type of a payroll category (PayrollCategory.Type). Superannuation categories are employer expenses
    /// (Superannuation), before-tax deductions (SuperannuationAsRetainment) or after-tax deductions (SuperannuationAsVoluntary).
    /// </summary>
    public enum PayrollCategoryType
    {
        Wage = 1,
        Entitlement = 2,
        Deduction = 3,
        PreTaxDeduction = 4,
        PostTaxDeduction = 5,
        Expense = 6,
        SuperannuationContribution = 7,
        SuperannuationExpense = 8,
        SuperannuationGuarranteeCharge = 9,
        Reportable = 10,
        Tax = 11,
        Superannuation = SuperannuationExpense,
        SuperannuationAsRetainment = PreTaxDeduction,
        SuperannuationAsVoluntary = PostTaxDeduction,
        SuperannuationDeductionBeforeTax = PreTaxDeduction,
        SuperannuationDeductionAfterTax = PostTaxDeduction,
        DeductionUserDefined = Deduction,
        EmploymentExpense = Expense,
        /// <summary>An entitlement accrued in hours: the stand-in's entitlements are all so (a pay advice shows their hours only).</summary>
        HourlyBasedEntitlement = Entitlement,
        /// <summary>Kinds a pay advice tells apart that the stand-in's company file does not hold.</summary>
        SalaryBasedEntitlement = 12,
        Bonus = 13,
        AccruedExpenseAdjustment = 14
    }
}

namespace VALNEVIK.Huxley.API.Enums.Payroll
{
    /// <summary>How an entitlement accrues.</summary>
    public enum EntitlementCalculationBasis
    {
        FlatRateFromHourly = 1,
        FlatRateFromQuantity = 2,
        FlatRateFromBaseRate = 3
    }

    /// <summary>How a deduction is calculated.</summary>
    public enum DeductionCalculationBasis
    {
        FlatRateFromHourly = 1,
        FlatRateFromQuantity = 2,
        FlatRateFromBaseRate = 3
    }

    /// <summary>How an employer expense is calculated.</summary>
    public enum ExpenseCalculationBasis
    {
        FlatAmount = 1,
        HoursWorked = 2
    }

    /// <summary>How a superannuation category is calculated.</summary>
    public enum SuperannuationCalculationBasis
    {
        FlatAmount = 1,
        FlatRateFromHourly = 2,
        FlatRateFromQuantity = 3,
        FlatRateFromBaseRate = 4
    }

    /// <summary>The kind of limit on a deduction, expense or superannuation category.</summary>
    public enum PayrollCategoryLimit
    {
        Percentage = 1,
        FlatRate = 2,
        FlatRateEachPeriod = 3
    }

    /// <summary>The period of an entitlement's calculation basis.</summary>
    public enum EntitlementCalculationBasisPeriod
    {
        Week = 1,
        Month = 2,
        Annum = 3
    }

    /// <summary>The period of a deduction's calculation basis.</summary>
    public enum DeductionCalculationBasisPeriod
    {
        Day = 1,
        Week = 2,
        Month = 3,
        Annum = 4
    }

    /// <summary>The period of an expense's calculation basis.</summary>
    public enum ExpenseCalculationBasisPeriod
    {
        Week = 1,
        Month = 2,
        Annum = 3
    }

    /// <summary>The period of a superannuation category's calculation basis.</summary>
    public enum SuperannuationCalculationBasisPeriod
    {
        Pay = 1,
        Day = 2,
        Week = 3,
        Month = 4,
        Annum = 5
    }

    /// <summary>The period of a deduction's or expense's limit.</summary>
    public enum PayrollLimitBasisPeriod
    {
        Pay = 1,
        Day = 2,
        Week = 3,
        Annum = 4
    }

    /// <summary>The period of a superannuation category's limit.</summary>
    public enum SuperLimitBasisPeriod
    {
        Pay = 1,
        Day = 2,
        Week = 3,
        Quarter = 4,
        Annum = 5
    }

    /// <summary>What a superannuation expense category's contribution is a share of.</summary>
    public enum ExpensePayrollCategoryContributionBasis
    {
        GrossAmount = 1,
        SuperBalance = 2,
        BasicEarnings = 3,
        OrdinaryTimeEarnings = 4
    }

    /// <summary>What an after-tax superannuation deduction's contribution is based on.</summary>
    public enum SuperDeductionAfterTaxContributionBasis
    {
        LifeTimeHealthCoverExemptionCard = 1,
        LifeTimeHealthCoverExemptionCardAndDisabilityExemption = 2
    }

    /// <summary>What a before-tax superannuation deduction's contribution is based on.</summary>
    public enum SuperDeductionBeforeTaxContributionBasis
    {
        SalaryEarnings = 1
    }

    /// <summary>The pay rate of an hourly wage category (PayrollCategory.PayRate).</summary>
    public enum HourlyWagesPayRate
    {
        FixedRate = 1,
        RegularRate = 2,
        FixedRates = FixedRate,
        FixedHourlyRate = FixedRate,
        HourlyRateMultiplier = RegularRate
    }

    /// <summary>The kind of a wage category: hourly or salary.</summary>
    public enum WagePayrollCategoryType
    {
        WorkHoursWage = 1,
        FixedSalaryWage = 2
    }
}
