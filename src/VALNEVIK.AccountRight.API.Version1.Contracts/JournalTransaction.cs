/*
 * Posted ledger transaction with its occurred and posted dates and its lines. Unlike
 * GeneralJournal it does not implement IBaseEntity, so it has no IsNew flag or SetIsNew.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// A posted journal transaction of the general ledger.
    /// </summary>
    public class JournalTransaction : IEntity<string>
    {
        public string Id { get; set; }

        public long RowVersion { get; set; }

        public string JournalType { get; set; }

        public DateTime DateOccurred { get; set; }

        public DateTime DatePosted { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Null until assigned; the class does not create the list.
        /// </summary>
        public List<JournalTransactionLine> Lines { get; set; }
    }
}
