using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee's payroll details: employment, wages, superannuation, tax, deductions, employer expenses and entitlements.
    /// OriginCountrySpecified and IncomeStreamSpecified tell whether a request gave those members (setting one sets its flag).
    /// </summary>
    public class EmployeePayrollDetails : BaseEntity2, IEntityUid
    {
        private string _originCountry;
        private IncomeStream? _incomeStream;

        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public EmployeeLink Employee { get; set; }

        public DateTime? DateOfBirth { get; set; }

        public Gender? Gender { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? TerminationDate { get; set; }

        public EmploymentBasis EmploymentBasis { get; set; }

        public EmploymentCategory EmploymentCategory { get; set; }

        public EmploymentStatus EmploymentStatus { get; set; }

        public PayrollEmploymentClassificationLink EmploymentClassification { get; set; }

        public PaySlipDelivery PaySlipDelivery { get; set; }

        public string PaySlipEmail { get; set; }

        public EmployeeWageInfo Wage { get; set; }

        public EmployeeSuperannuationInfo Superannuation { get; set; }

        public EmployeeTaxInfo Tax { get; set; }

        public List<PayrollCategoryLink> Deductions { get; set; }

        public List<PayrollCategoryLink> EmployerExpenses { get; set; }

        public List<EmployeeEntitlementInfo> Entitlements { get; set; }

        public EmployeeTimeBillingInfo TimeBilling { get; set; }

        public string OriginCountry
        {
            get => _originCountry;
            set
            {
                _originCountry = value;
                OriginCountrySpecified = true;
            }
        }

        public bool OriginCountrySpecified { get; set; }

        public IncomeStream? IncomeStream
        {
            get => _incomeStream;
            set
            {
                _incomeStream = value;
                IncomeStreamSpecified = true;
            }
        }

        public bool IncomeStreamSpecified { get; set; }
    }

    /// <summary>How an employee is paid: the pay basis, rates, frequency, wages expense account and wage categories.</summary>
    public class EmployeeWageInfo
    {
        public EmploymentPayBasis PayBasis { get; set; }

        public decimal AnnualSalary { get; set; }

        public decimal HourlyRate { get; set; }

        public PayFrequency PayFrequency { get; set; }

        public decimal HoursInWeeklyPayPeriod { get; set; }

        public AccountLink WagesExpenseAccount { get; set; }

        public List<PayrollCategoryLink> WageCategories { get; set; }
    }

    /// <summary>An employee's superannuation fund, membership number and superannuation categories.</summary>
    public class EmployeeSuperannuationInfo
    {
        public SuperannuationFundLink SuperannuationFund { get; set; }

        public string EmployeeMembershipNumber { get; set; }

        public List<PayrollCategoryLink> SuperannuationCategories { get; set; }
    }

    /// <summary>An employee's tax: the tax file number (masked when read), tax table, tax category and adjustments.</summary>
    public class EmployeeTaxInfo
    {
        public string TaxFileNumber { get; set; }

        public TaxTableLink TaxTable { get; set; }

        public decimal WithholdingVariationRate { get; set; }

        public decimal TotalRebatesPerYear { get; set; }

        public decimal ExtraTaxPerPay { get; set; }

        public PayrollCategoryLink TaxCategory { get; set; }
    }

    /// <summary>An entitlement category as it stands for an employee: whether assigned, and the hours carried over and accrued.</summary>
    public class EmployeeEntitlementInfo
    {
        public bool IsAssigned { get; set; }

        public PayrollCategoryLink EntitlementCategory { get; set; }

        public decimal CarryOver { get; set; }

        public decimal YearToDate { get; set; }

        public decimal Total { get; set; }
    }

    /// <summary>A link to a PAYG tax table.</summary>
    public class TaxTableLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }
    }

    /// <summary>A link to an employment classification.</summary>
    public class PayrollEmploymentClassificationLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }
    }

    public enum Gender
    {
        Male,
        Female,
        Intermediate
    }

    public enum EmploymentBasis
    {
        Unknown,
        Full_Time,
        Part_Time,
        Casual,
        PAYG,
        Contractor
    }

    public enum EmploymentCategory
    {
        Regular,
        Voluntary_Agreement,
        Seasonal
    }

    public enum EmploymentStatus
    {
        None,
        Superannuation_Guarantee_Charge_Percentage,
        Working_Holiday_Maker,
        Withholding_Variation,
        Foreign_Resident
    }

    public enum PaySlipDelivery
    {
        Default,
        None,
        Printed_Paper,
        Email,
        Portal
    }

    /// <summary>How an employee's pay is set: by a salary (Salary, also named Salaried) or by hourly wages.</summary>
    public enum EmploymentPayBasis
    {
        Unknown,
        Salary,
        Wage,
        Salaried = Salary
    }
}
