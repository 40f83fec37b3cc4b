namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The answer to a bank feed message: how many of its transactions were added to the company file.
    /// </summary>
    public class BankFeedsResponse
    {
        /// <summary>
        /// Counts the transactions added to the company file, not those received.
        /// </summary>
        public int NoOfTransactions { get; set; }
    }
}
