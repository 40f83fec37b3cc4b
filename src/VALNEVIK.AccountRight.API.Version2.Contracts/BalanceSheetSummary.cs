using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The balance of each balance sheet account as of a date.
    /// </summary>
    public class BalanceSheetSummary : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        /// <summary>
        /// The date the balances are taken at; requests pass it as the asOfDate query parameter.
        /// </summary>
        public DateTime AsOfDate { get; set; }

        public bool YearEndAdjust { get; set; }

        public ReportingBasis? ReportingBasis { get; set; }

        public List<AccountsBreakdown> AccountsBreakdown { get; set; }
    }
}
