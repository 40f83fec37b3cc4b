using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a journal transaction: an amount posted to an account, as a debit or a credit.
    /// </summary>
    public class JournalTransactionLine
    {
        public AccountLink Account { get; set; }

        public JobLink Job { get; set; }

        public string LineDescription { get; set; }

        public decimal Amount { get; set; }

        public bool IsCredit { get; set; }

        public DateTime? ReconciledDate { get; set; }

        public decimal? UnitCount { get; set; }
    }
}
