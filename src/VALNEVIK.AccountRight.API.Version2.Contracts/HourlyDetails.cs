namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How an hourly wage payroll category is paid.
    /// </summary>
    public class HourlyDetails
    {
        public HourlyDetailsPayRate PayRate { get; set; }

        public decimal? RegularRateMultiplier { get; set; }

        public decimal? FixedHourlyRate { get; set; }

        public bool AutomaticallyAdjustBaseAmounts { get; set; }
    }
}
