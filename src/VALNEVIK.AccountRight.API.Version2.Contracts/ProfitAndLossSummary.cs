using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The total of each profit and loss account between two dates.
    /// </summary>
    public class ProfitAndLossSummary : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public ReportingBasis ReportingBasis { get; set; }

        public bool YearEndAdjust { get; set; }

        public List<AccountsBreakdown> AccountsBreakdown { get; set; }
    }
}
