namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The amount budgeted for one calendar month.
    /// </summary>
    public class MonthlyBudget
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public decimal Amount { get; set; }
    }
}
