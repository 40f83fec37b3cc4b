namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee's time billing rates.
    /// </summary>
    public class EmployeeTimeBillingInfo
    {
        public decimal EmployeeBillingRateExcludingTax { get; set; }

        public decimal CostPerHour { get; set; }
    }
}
