namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a pay advice: one payroll category's amount, hours, rate and year-to-date figure.
    /// </summary>
    public class EmployeePayrollAdviceLine
    {
        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? Amount { get; set; }

        public decimal? Hours { get; set; }

        public decimal? CalculationRate { get; set; }

        public decimal YearToDate { get; set; }
    }
}
