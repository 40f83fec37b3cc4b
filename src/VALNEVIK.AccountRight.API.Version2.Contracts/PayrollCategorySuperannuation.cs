/*
 * A superannuation payroll category: what its contribution is based on, the accounts it posts to,
 * how the contribution and its limit are worked out, and the payroll categories exempt from it.
 */
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A superannuation payroll category.
    /// </summary>
    public class PayrollCategorySuperannuation : PayrollCategory
    {
        public PayrollCategorySuperannuationContributionType ContributionType { get; set; }

        public AccountLink ExpenseAccount { get; set; }

        public AccountLink PayableAccount { get; set; }

        public bool PrintOnPayAdvice { get; set; }

        public PayrollCategorySuperannuationCalculationBasis CalculationBasis { get; set; }

        public decimal Exclusion { get; set; }

        public PayrollCategorySuperannuationLimit Limit { get; set; }

        public decimal Threshold { get; set; }

        public IList<PayrollCategoryLink> Exemptions { get; set; }
    }

    /// <summary>
    /// How a superannuation contribution is calculated.
    /// </summary>
    public class PayrollCategorySuperannuationCalculationBasis
    {
        /// <summary>
        /// FixedDollars has the same value as FlatAmount, and CategoryBalance the same as
        /// FlatRateFromBaseRate, so either name sets the same basis.
        /// </summary>
        public PayrollCategorySuperannuationCalculationBasisType Type { get; set; }

        /// <summary>
        /// Nullable: a percentage basis uses this with PayrollCategory, while a fixed-amount basis
        /// uses FixedDollarsOf with AccrualPeriod instead.
        /// </summary>
        public decimal? PercentageOf { get; set; }

        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? FixedDollarsOf { get; set; }

        /// <summary>
        /// The calculation's periods include Monthly; the limit's AccrualPeriod uses a separate
        /// enum that has Quarterly and no Monthly.
        /// </summary>
        public PayrollCategorySuperannuationAccrualPeriod? AccrualPeriod { get; set; }
    }

    /// <summary>
    /// The limit on a superannuation contribution.
    /// </summary>
    public class PayrollCategorySuperannuationLimit
    {
        public PayrollCategorySuperannuationLimitType Type { get; set; }

        public decimal? PercentageOf { get; set; }

        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? FixedDollarsOf { get; set; }

        public PayrollCategorySuperannuationLimitAccrualPeriod? AccrualPeriod { get; set; }
    }
}
