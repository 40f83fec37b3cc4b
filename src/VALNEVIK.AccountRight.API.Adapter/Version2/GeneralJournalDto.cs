/*
 * Flat query row for a general journal joined with a single journal line and that line's account,
 * job, category and tax details. The header fields repeat on each row. Line, account, job and tax
 * columns are nullable, so a row can hold a header without them. Foreign amounts sit beside local
 * ones, with the currency id and exchange rate carried once per journal.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class GeneralJournalDto
    {
        /// <summary>
        /// The change counter arrives as raw bytes, like ChangeCtr on other rows that are converted
        /// with ToLong.
        /// </summary>
        public byte[] GeneralJournalChangeCtr { get; set; }

        public string GeneralJournalDescription { get; set; }

        public DateTime GeneralJournalDateOccurred { get; set; }

        public string GeneralJournalMemo { get; set; }

        public Guid GeneralJournalUID { get; set; }

        /// <summary>
        /// A flag stored beside the occurred date on the journal header.
        /// </summary>
        public bool GeneralJournalDateOccurredIs13Period { get; set; }

        public int? ForeignCurrencyID { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public Guid? CategoryUID { get; set; }

        public string CategoryNumber { get; set; }

        public string CategoryName { get; set; }

        public int? GeneralJournalLineRecordID { get; set; }

        /// <summary>
        /// Separate from the header's change counter, so each line carries its own row version.
        /// </summary>
        public byte[] GeneralJournalLineChangeCtr { get; set; }

        public int? GeneralJournalLineAccountID { get; set; }

        /// <summary>
        /// Nullable, so a missing line can be told apart from a debit.
        /// </summary>
        public bool? GeneralJournalLineIsCredit { get; set; }

        public string GeneralJournalLineDescription { get; set; }

        public decimal? GeneralJournalLineAmount { get; set; }

        /// <summary>
        /// Only meaningful alongside ForeignCurrencyID and CurrencyExchangeRate above.
        /// </summary>
        public decimal? GeneralJournalLineAmountForeign { get; set; }

        public decimal? GeneralJournalLineUnitCount { get; set; }

        public Guid? AccountUID { get; set; }

        public string AccountName { get; set; }

        public string AccountIdentifier { get; set; }

        public Guid? JobUID { get; set; }

        public string JobIdentifier { get; set; }

        public string JobName { get; set; }

        public int? TaxTransactionTaxCodeID { get; set; }

        public bool? TaxTransactionIsCollected { get; set; }

        public Guid? TaxTransactionTaxCodeUID { get; set; }

        public string TaxTransactionTaxCode { get; set; }

        public int? TaxTransactionComponentTaxCodeID { get; set; }

        public decimal? TaxTransactionComponentTaxAmount { get; set; }

        public decimal? TaxTransactionComponentTaxAmountForeign { get; set; }

        /// <summary>
        /// Raw integer codes kept as stored; they are left undecoded at this level.
        /// </summary>
        public int? TaxTransactionComponentPayedBehaviour { get; set; }

        public int? TaxTransactionComponentTaxCodeType { get; set; }
    }   
}
