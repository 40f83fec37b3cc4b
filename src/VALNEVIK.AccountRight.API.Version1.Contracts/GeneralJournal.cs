/*
 * General journal entry: header fields with a list of lines, each carrying its own RowVersion; the
 * IsNew flag reported to IBaseEntity comes from a private field set only by SetIsNew.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// A general journal entry; its id is the entry's journal number.
    /// </summary>
    public class GeneralJournal : IEntity<string>, IBaseEntity
    {
        private bool _isNew;

        public string Id { get; set; }

        public long RowVersion { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// Reads Accrual when never set, since that is the enum's zero value.
        /// </summary>
        public GSTReportingMethod GSTReportingMethod { get; set; }

        public bool IsTaxInclusive { get; set; }

        public bool IsYearEndAdjustment { get; set; }

        public string CategoryId { get; set; }

        /// <summary>
        /// Null until assigned; the class does not create the list.
        /// </summary>
        public List<GeneralJournalLine> Lines { get; set; }

        bool IBaseEntity.IsNew => _isNew;

        public void SetIsNew(bool isNew)
        {
            _isNew = isNew;
        }
    }
}
