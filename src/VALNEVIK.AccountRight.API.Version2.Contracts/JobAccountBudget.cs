namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The amount a job is budgeted on an account.
    /// </summary>
    public class JobAccountBudget
    {
        public AccountLink Account { get; set; }

        public decimal Amount { get; set; }
    }
}
