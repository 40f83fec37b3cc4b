namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// One partner's share of a profit or loss distribution and the accounts it posts to.
    /// </summary>
    public class ProfitLossDistributionAccount
    {
        public AccountLink HeaderAccount { get; set; }

        public AccountLink CurrentEarningsAccount { get; set; }

        public AccountLink RetainedEarningsAccount { get; set; }

        public decimal Value { get; set; }

        public ProfitLossDistributionUnit Unit { get; set; }
    }
}
