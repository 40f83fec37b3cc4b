using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A superannuation fund that employees' contributions are paid to.
    /// </summary>
    public class PayrollSuperannuationFund : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Name { get; set; }

        public string EmployerMembershipNumber { get; set; }

        public string PhoneNumber { get; set; }

        public string Website { get; set; }

        /// <summary>The kind of fund: its number, or APRASuperFund (0) or SelfManagedSuperFund (1).</summary>
        public string FundType { get; set; }

        public bool IsPaySuperFund { get; set; }

        public string SuperProductAbn { get; set; }

        public string SuperProductId { get; set; }

        public string SuperProductName { get; set; }
    }
}
