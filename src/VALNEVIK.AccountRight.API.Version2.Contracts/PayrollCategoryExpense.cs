using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employer expense payroll category.
    /// </summary>
    public class PayrollCategoryExpense : PayrollCategory
    {
        public AccountLink ExpenseAccount { get; set; }

        public AccountLink PayableAccount { get; set; }

        public bool PrintOnPayAdvice { get; set; }

        public PayrollCategoryExpenseCalculationBasis CalculationBasis { get; set; }

        public PayrollCategoryExpenseLimit Limit { get; set; }

        public decimal Threshold { get; set; }

        public IList<PayrollCategoryLink> Exemptions { get; set; }
    }

    /// <summary>
    /// How an employer expense is calculated: a percentage of a payroll category's balance, or fixed dollars over a period.
    /// </summary>
    public class PayrollCategoryExpenseCalculationBasis
    {
        public PayrollCategoryExpenseCalculationBasisType Type { get; set; }

        public decimal? PercentageOf { get; set; }

        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? FixedDollarsOf { get; set; }

        public PayrollCategoryExpenseAccrualPeriod? AccrualPeriod { get; set; }
    }

    /// <summary>
    /// The limit on an employer expense.
    /// </summary>
    public class PayrollCategoryExpenseLimit
    {
        public PayrollCategoryExpenseLimitType Type { get; set; }

        public decimal? PercentageOf { get; set; }

        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? FixedDollarsOf { get; set; }

        public PayrollCategoryLimitAccrualPeriod? AccrualPeriod { get; set; }
    }
}
