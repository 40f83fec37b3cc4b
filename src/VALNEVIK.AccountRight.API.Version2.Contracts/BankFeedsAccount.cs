using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The bank account of a bank feed message, its balance and its transactions.
    /// </summary>
    public class BankFeedsAccount
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public string BSB { get; set; }

        public string Type { get; set; }

        public string InstitutionName { get; set; }

        public string Currency { get; set; }

        public string Country { get; set; }

        /// <summary>The date of the balance, yyyy-MM-dd; blank for none.</summary>
        public string BalanceDate { get; set; }

        /// <summary>
        /// Nullable, because a message need not carry a balance.
        /// </summary>
        public decimal? Balance { get; set; }

        /// <summary>
        /// The transactions this message delivers; BankFeedsResponse counts those that were added.
        /// </summary>
        public IEnumerable<BankFeedsTransaction> Transactions { get; set; }
    }
}
