using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The amount and hours paid under each payroll category between two dates.
    /// </summary>
    public class PayrollCategorySummary : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public List<PayrollCategoryBreakdown> PayrollCategoryBreakdown { get; set; }
    }
}
