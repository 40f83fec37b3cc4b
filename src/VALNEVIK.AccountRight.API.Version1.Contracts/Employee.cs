/*
 * Employee card: Contact's fields plus employment, pay, superannuation and tax details. The two
 * dates are nullable so a card can lack them, while each enum property reads its zero value when
 * unset.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class Employee : Contact
    {
        public DateTime? DateOfBirth { get; set; }

        public Gender Gender { get; set; }

        public DateTime? StartDate { get; set; }

        public EmploymentType EmploymentBasis { get; set; }

        public EmploymentCategory EmploymentCategory { get; set; }

        public EmploymentStatus EmploymentStatus { get; set; }

        public string EmploymentClassification { get; set; }

        public PaySlipDeliveryOptions PaySlipDelivery { get; set; }

        public string PaySlipEmail { get; set; }

        /// <summary>
        /// AnnualSalary and HourlyRate are both kept whatever this basis is; nothing in this class
        /// ties them to it.
        /// </summary>
        public EmploymentPayBasis EmploymentPayBasis { get; set; }

        public decimal AnnualSalary { get; set; }

        public decimal HourlyRate { get; set; }

        public PayFrequency PayFrequency { get; set; }

        public decimal WeeklyPayPeriodHours { get; set; }

        public string WagesExpenseAccountId { get; set; }

        public string SuperannuationFundId { get; set; }

        public string SuperannuationFundMembershipNumber { get; set; }

        public string TaxFileNumber { get; set; }

        public string TaxTable { get; set; }

        public decimal WithholdingVariationRate { get; set; }

        public decimal TotalRebates { get; set; }

        public decimal ExtraTax { get; set; }

        public decimal BillingRate { get; set; }

        public decimal CostPerHour { get; set; }

        public string EmployeeMemo { get; set; }

        /// <summary>
        /// IsReportable and ABN also appear on Supplier, with the same types.
        /// </summary>
        public bool IsReportable { get; set; }

        public string ABN { get; set; }
    }
}
