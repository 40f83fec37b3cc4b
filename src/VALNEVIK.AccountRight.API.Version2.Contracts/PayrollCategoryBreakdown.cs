namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// One payroll category's amount and hours in a payroll category summary.
    /// </summary>
    public class PayrollCategoryBreakdown
    {
        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal Amount { get; set; }

        public decimal Hours { get; set; }
    }
}
