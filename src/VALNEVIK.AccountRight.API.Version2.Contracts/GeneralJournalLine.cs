/*
 * Holds one line of a general journal: the account, job, tax code and location, the credit or
 * debit side, and the amounts. Its row version comes from LineRowVersion.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class GeneralJournalLine : LineRowVersion
    {
        public AccountLink Account { get; set; }

        public JobLink Job { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public string Memo { get; set; }

        public bool IsCredit { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Nullable, unlike Amount and TaxAmount, so it may be left out.
        /// </summary>
        public decimal? AmountForeign { get; set; }

        public decimal TaxAmount { get; set; }

        public bool IsOverriddenTaxAmount { get; set; }

        public decimal? UnitCount { get; set; }

        public LocationLink Location { get; set; }
    }
}
