// Stand-in for Huxley's superannuation fund business object (a SuperannuationFund row).
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface ISuperannuationFund : IAggregateRoot
    {
        Guid? UID { get; }

        string Description { get; set; }

        string EmployerMembershipNumber { get; set; }

        string ContactPhoneNumber { get; set; }

        string Website { get; set; }

        /// <summary>0: an APRA regulated fund, 1: a self managed fund.</summary>
        int FundType { get; set; }

        bool IsPaySuperFund { get; set; }

        string SuperProductAbn { get; set; }

        string SuperProductId { get; set; }

        string SuperProductName { get; set; }
    }
}
