/*
 * One line of a general journal: account, amount and its side, job, memo and tax.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class GeneralJournalLine
    {
        /// <summary>
        /// RowId and RowVersion belong to the line itself, apart from the journal's own RowVersion.
        /// </summary>
        public int RowId { get; set; }

        public long RowVersion { get; set; }

        public string AccountId { get; set; }

        public string AccountName { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Amount carries no side of its own; this flag says whether it is a credit or a debit.
        /// </summary>
        public bool IsCredit { get; set; }

        public string JobId { get; set; }

        public string Memo { get; set; }

        public string TaxCodeId { get; set; }

        public decimal TaxAmount { get; set; }

        public bool IsOverridenTaxAmount { get; set; }
    }
}
