using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An entitlement payroll category (leave that accrues).
    /// </summary>
    public class PayrollCategoryEntitlement : PayrollCategory
    {
        public PayrollCategoryEntitlementCalculationBasis CalculationBasis { get; set; }

        public bool PrintOnPayAdvice { get; set; }

        public bool CarryEntitlementOverToNextYear { get; set; }

        public IList<PayrollCategoryLink> LinkedPayrollCategoryWages { get; set; }

        public IList<PayrollCategoryLink> Exemptions { get; set; }
    }

    /// <summary>
    /// How an entitlement accrues: a percentage of a payroll category, or fixed hours over a period.
    /// </summary>
    public class PayrollCategoryEntitlementCalculationBasis
    {
        public PayrollCategoryEntitlementCalculationBasisType Type { get; set; }

        public decimal? PercentageOf { get; set; }

        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? FixedHoursOf { get; set; }

        public PayrollCategoryEntitlementAccrualPeriod? AccrualPeriod { get; set; }
    }
}
