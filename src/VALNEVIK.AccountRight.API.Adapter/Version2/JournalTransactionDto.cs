/*
 * Plain data carriers for a journal transaction and for one of its lines. The classes have no
 * behaviour.
 */
using VALNEVIK.Huxley.API.Enums;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class JournalTransactionDto
    {
        public string DisplayId { get; set; }

        public byte[] ChangeCounter { get; set; }

        public int JournalType { get; set; }

        public DateTime DateOccured { get; set; }

        public DateTime DatePosted { get; set; }

        public string Description { get; set; }

        public Guid UID { get; set; }

        public int RecordId { get; set; }

        public Guid SourceTransactionId { get; set; }

        /// <summary>
        /// An enum value from the Huxley API, not a raw integer like JournalType above.
        /// </summary>
        public BusinessEventOfType SourceTransactionType { get; set; }
    }

    internal class JournalTransactionLineDto
    {
        public int RecordId { get; set; }

        public int TransactionRecordId { get; set; }

        /// <summary>
        /// AccountId and JobId are nullable, so a line can carry no account or job reference. Code
        /// that reads them must handle null.
        /// </summary>
        public Nullable<int> AccountId { get; set; }

        public Nullable<int> JobId { get; set; }

        public string Description { get; set; }

        public Decimal Amount { get; set; }

        public Boolean IsCredit { get; set; }

        public Nullable<DateTime> ReconciledDate { get; set; }

        public Nullable<Decimal> UnitCount { get; set; }
    }
}
