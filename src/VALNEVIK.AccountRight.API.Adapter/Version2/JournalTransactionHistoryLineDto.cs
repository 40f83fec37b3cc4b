/*
 * Carries one line of a journal transaction history entry, linked to its parent by
 * TransactionRecordId. Account, job, reconciled date and unit count may be null.
 */
using System;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class JournalTransactionHistoryLineDto
    {
        public int RecordId { get; set; }
        public int TransactionRecordId { get; set; }
        public int? AccountId { get; set; }
        public int? JobId { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public bool IsCredit { get; set; }
        public DateTime? ReconciledDate { get; set; }
        public decimal? UnitCount { get; set; }
    }
}
