/*
 * Carries one journal transaction history row as read from the database. Besides the posted and
 * last-modified dates, it keeps the audit operation type, and the API date is chosen from these.
 * The source transaction id and type are nullable, so a row may have no linked business event.
 * GroupUID and RecordId are stored unchanged.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class JournalTransactionHistoryDto
    {
        public string DisplayId { get; set; }
        /// <summary>
        /// Row version stored as raw bytes.
        /// </summary>
        public byte[] ChangeCounter { get; set; }
        public SourceJournalType JournalType { get; set; }
        public DateTime DateOccurred { get; set; }
        public DateTime DatePosted { get; set; }
        public DateTime LastModified { get; set; }
        public string Description { get; set; }
        public Guid UID { get; set; }
        public int RecordId { get; set; }
        public Guid? SourceTransactionId { get; set; }
        public BusinessEventOfType? SourceTransactionType { get; set; }
        public SecurityAuditJournalTransactionOperationType OperationType { get; set; }
        public Guid GroupUID { get; set; }

        public DateTime GetDatePostedForApi()
        {
            // Deleted and updated transactions show the last modified date
            // All other operations show the posting date (Date Posted)
            var showPostingDate = OperationType != SecurityAuditJournalTransactionOperationType.Deleted &&
                                  OperationType != SecurityAuditJournalTransactionOperationType.Updated;

            return showPostingDate ? DatePosted : LastModified;
        }
    }
}
