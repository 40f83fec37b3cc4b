using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A deduction payroll category.
    /// </summary>
    public class PayrollCategoryDeduction : PayrollCategory
    {
        public AccountLink PayableAccount { get; set; }

        public PayrollCategoryDeductionCalculationBasis CalculationBasis { get; set; }

        public PayrollCategoryDeductionLimit Limit { get; set; }

        public IList<PayrollCategoryLink> Exemptions { get; set; }
    }

    /// <summary>
    /// How a deduction is calculated: a percentage of a payroll category, or fixed dollars over a period.
    /// </summary>
    public class PayrollCategoryDeductionCalculationBasis
    {
        public PayrollCategoryDeductionCalculationBasisType Type { get; set; }

        public decimal? PercentageOf { get; set; }

        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? FixedDollarsOf { get; set; }

        public PayrollCategoryDeductionAccrualPeriod? AccrualPeriod { get; set; }
    }

    /// <summary>
    /// The limit on a deduction: a percentage of a payroll category, or fixed dollars over a period.
    /// </summary>
    public class PayrollCategoryDeductionLimit
    {
        public PayrollCategoryDeductionLimitType Type { get; set; }

        public decimal? PercentageOf { get; set; }

        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? FixedDollarsOf { get; set; }

        public PayrollCategoryLimitAccrualPeriod? AccrualPeriod { get; set; }
    }
}
