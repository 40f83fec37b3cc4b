using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A payroll category (wage, entitlement, deduction, expense, superannuation or tax).
    /// </summary>
    public class PayrollCategory : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Name { get; set; }

        public PayrollCategoryType Type { get; set; }

        public STPCategory? StpCategory { get; set; }
    }
}
