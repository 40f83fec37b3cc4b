using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee's payment summary report, identified by the employee's payroll details: the employee and the latest
    /// payment summary (null when the employee has none).
    /// </summary>
    public class EmployeePaymentSummaryReport : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public EmployeeLink Employee { get; set; }

        public EmployeePaymentSummary EmployeePaymentSummary { get; set; }

        public long RowVersion { get; set; }
    }

    /// <summary>
    /// An employee's payment summary of a payroll year: whether it is the original or an amendment, and the forms it is
    /// printed as.
    /// </summary>
    public class EmployeePaymentSummary
    {
        public int Year { get; set; }

        public PaymentSummaryStatus Status { get; set; }

        public List<EmployeePaymentSummaryTypeLink> Types { get; set; }
    }

    public enum PaymentSummaryStatus
    {
        Original,
        Amended
    }

    /// <summary>
    /// A form of a payment summary: its kind and the summary's UID.
    /// </summary>
    public class EmployeePaymentSummaryTypeLink
    {
        public Guid UID { get; set; }

        public EmployeePaymentSummaryType Type { get; set; }
    }

    public enum EmployeePaymentSummaryType
    {
        Employee,
        Employer,
        Contractor
    }
}
