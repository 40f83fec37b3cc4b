/*
 * Carries one line of a money-received transaction: its owner and row keys, account, optional job,
 * tax code, memo and amounts.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ReceiveMoneyTxnLineDto
    {
        /// <summary>
        /// Holds the RecordID of the parent receipt that this line belongs to.
        /// </summary>
        public int ReceiveRecordID { get; set; }
        public int RowID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public int LineNumber { get; set; }
        public int AccountId { get; set; }
        /// <summary>
        /// JobUid is nullable because a line can have no job, while TaxCodeUid is always set.
        /// </summary>
        public Guid? JobUid { get; set; }
        public string JobNumber { get; set; }
        public string JobName { get; set; }
        public Guid TaxCodeUid { get; set; }
        public string TaxCodeCode { get; set; }
        public string Memo { get; set; }
        public decimal Amount { get; set; }
        public decimal? TaxAmount { get; set; }
        public decimal? UnitCount { get; set; }
    }
}
