/*
 * Carries one employee payroll-details row as fetched by the query layer, before it is converted
 * into API contract types.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EmployeePayrollDetailsDto
    {
        public int RecordID { get; set; }

        /// <summary>
        /// Payroll detail Uid; it becomes the report UID and is passed to the payment summary
        /// service.
        /// </summary>
        public Guid UID { get; set; }

        public DateTime? StartDate { get; set; }

        public Gender Gender { get; set; }

        /// <summary>
        /// Card link of the employee; the report helper converts it with ConvertToCardLink into an
        /// EmployeeLink.
        /// </summary>
        public CardLinkDto Employee { get; set; }

        public DateTime? DateOfBirth { get; set; }

        public DateTime? TerminationDate { get; set; }

        /// <summary>
        /// Stored employment type; the report helper maps it to an EmploymentBasis with
        /// GetEmploymentBasisMappedType, which decides the payment summary types.
        /// </summary>
        public EmploymentType EmploymentBasis { get; set; }

        public EmploymentCategory EmploymentCategory { get; set; }

        public EmploymentStatus EmploymentStatus { get; set; }

        public string EmloymentClassificationName { get; set; }

        public PaySlipDeliveryOptions PaySlipDelivery { get; set; }

        public string PaySlipEmail { get; set; }

        public EmployeePayBasis PayBasis { get; set; }

        public decimal AnnualSalary { get; set; }

        public decimal HourlyRate { get; set; }

        public FrequencyOfPay PayFrequency { get; set; }

        public decimal HoursInWeeklyPayPeriod { get; set; }

        public Guid WagesAccountUID { get; set; }

        public string WagesAccountName { get; set; }

        public string WagesAccountIdentifier { get; set; }

        public string SuperfundEmployeeMembershipNumber { get; set; }

        public string SuperannuationName { get; set; }

        public string TaxFileNumber { get; set; }

        public decimal WithholdingVariationRate { get; set; }

        public decimal TotalRebatesPerYear { get; set; }

        public decimal ExtraTaxPerPay { get; set; }

        public Guid TaxTableUid { get; set; }

        public string TaxTableName { get; set; }

        public Guid? SuperannuationFundUID { get; set; }

        public Guid? EmploymentClassificationUid { get; set; }

        public decimal BillingRate { get; set; }

        public decimal CostPerHour { get; set; }

        public string OriginCountry { get; set; }

        public IncomeStreamOptions? IncomeStream { get; set; }

        public DateTime LastModified { get; set; }

        /// <summary>
        /// Row change counter as raw bytes; the report helper turns it into the RowVersion number
        /// with ToLong.
        /// </summary>
        public byte[] ChangeCtr { get; set; }
    }
}
