using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee's pay advice (pay slip) for one pay: the employer, the pay period, the lines by payroll category and the totals.
    /// </summary>
    public class EmployeePayrollAdvice : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public CompanyLink Employer { get; set; }

        public EmployeeLink Employee { get; set; }

        public DateTime PayPeriodStartDate { get; set; }

        public DateTime PayPeriodEndDate { get; set; }

        public DateTime PaymentDate { get; set; }

        public string ChequeNumber { get; set; }

        public decimal GrossPay { get; set; }

        public decimal NetPay { get; set; }

        public DateTime? DateOfBirth { get; set; }

        public PayFrequency PayFrequency { get; set; }

        public decimal AnnualSalary { get; set; }

        public decimal HourlyRate { get; set; }

        public SuperannuationFundLink SuperannuationFund { get; set; }

        public EmploymentClassificationLink EmploymentClassification { get; set; }

        public List<EmployeePayrollAdviceLine> Lines { get; set; }
    }
}
