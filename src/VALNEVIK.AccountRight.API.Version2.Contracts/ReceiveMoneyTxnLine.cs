namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a receive money transaction: an amount received from an account.
    /// </summary>
    public class ReceiveMoneyTxnLine : LineRowVersion
    {
        public AccountLink Account { get; set; }

        public JobLink Job { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public string Memo { get; set; }

        public decimal Amount { get; set; }

        public decimal? UnitCount { get; set; }
    }
}
