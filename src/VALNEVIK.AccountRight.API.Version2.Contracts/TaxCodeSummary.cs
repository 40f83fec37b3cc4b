using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The sales, purchases and tax of each tax code between two dates.
    /// </summary>
    public class TaxCodeSummary : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public ReportingBasis ReportingBasis { get; set; }

        public bool YearEndAdjust { get; set; }

        public List<TaxCodeBreakdown> TaxCodeBreakdown { get; set; }
    }
}
