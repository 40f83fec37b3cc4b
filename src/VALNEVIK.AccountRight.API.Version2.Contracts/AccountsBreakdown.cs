namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// One account's total in a balance sheet or profit and loss summary.
    /// </summary>
    public class AccountsBreakdown
    {
        public AccountLink Account { get; set; }

        /// <summary>
        /// The linked account's total, as the summary reports it.
        /// </summary>
        public decimal AccountTotal { get; set; }
    }
}
