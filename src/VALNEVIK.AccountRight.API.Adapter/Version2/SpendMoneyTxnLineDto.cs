/*
 * Flat data holder for one spend-money line, tied to its header by SpendMoneyTxnRecordID. It
 * carries the account, amount, an optional job, the tax code and the tax amount.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class SpendMoneyTxnLineDto
    {
        public int SpendMoneyTxnRecordID { get; set; }

        public int LineRecordId { get; set; }

        public byte[] ChangeCtr { get; set; }

        public int AccountId { get; set; }

        public decimal Amount { get; set; }

        public decimal? UnitCount { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// Nullable, so a line can carry no job.
        /// </summary>
        public Guid? JobUid { get; set; }

        public string JobNumber { get; set; }

        public string JobName { get; set; }

        public Guid TaxCodeUid { get; set; }

        public string TaxCodeCode { get; set; }

        public decimal TaxAmount { get; set; }
    }
}
