/*
 * Carries a general journal entry: its date, GST reporting method, category, memo, lines and
 * optional foreign currency. It implements the shared UID interface.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A general journal entry and its lines.
    /// </summary>
    public class GeneralJournal : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string DisplayID { get; set; }

        public DateTime DateOccurred { get; set; }

        public GSTReportingMethod GSTReportingMethod { get; set; }

        public bool IsYearEndAdjustment { get; set; }

        public CategoryLink Category { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// Each line's IsCredit puts its Amount on the credit or the debit side.
        /// </summary>
        public IList<GeneralJournalLine> Lines { get; set; }

        /// <summary>
        /// Nullable, so a journal may leave the rate out.
        /// </summary>
        public decimal? CurrencyExchangeRate { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public bool IsTaxInclusive { get; set; }
    }
}
