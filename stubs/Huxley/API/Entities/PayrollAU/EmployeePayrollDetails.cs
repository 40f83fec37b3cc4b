// Stand-in for Huxley's employee payroll details business object (an employee's EmployeePayrollDetail row), the lines of its
// standard pay (one per payroll category assigned to the employee), its entitlement accruals, the payroll enumerations and
// code numbers the adapter reads them with, and the payroll settings.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IEmployeePayrollDetails : IAggregateRoot
    {
        /// <summary>Card record id of the employee.</summary>
        int EmployeeId { get; set; }

        DateTime? DateOfBirth { get; set; }

        Gender EmployeeGender { get; set; }

        DateTime? StartDate { get; set; }

        DateTime? TerminationDate { get; set; }

        EmploymentType EmploymentBasis { get; set; }

        EmploymentCategory EmploymentCategory { get; set; }

        EmploymentStatus Status { get; set; }

        int? EmploymentClassificationId { get; set; }

        PaySlipDeliveryOptions PaySlipDelivery { get; set; }

        string PaySlipEmail { get; set; }

        EmployeePayBasis PayBasis { get; set; }

        decimal AnnualSalary { get; set; }

        decimal HourlyRate { get; set; }

        FrequencyOfPay PayFrequency { get; set; }

        decimal WeeklyPayPeriodHours { get; set; }

        int WagesExpenseAccountId { get; set; }

        int? SuperannuationFundId { get; set; }

        string SuperannuationFundMembershipNumber { get; set; }

        string TaxFileNumber { get; set; }

        int? TaxTableId { get; set; }

        decimal WithholdingVariationRate { get; set; }

        decimal TotalRebates { get; set; }

        decimal ExtraTax { get; set; }

        decimal BillingRate { get; set; }

        decimal CostPerHour { get; set; }

        string OriginCountry { get; set; }

        IncomeStreamOptions? IncomeStream { get; set; }

        /// <summary>Category record id of the standard pay; null for none.</summary>
        int? CategoryId { get; set; }

        string Memo { get; set; }

        /// <summary>The lines of the standard pay: one per payroll category assigned to the employee.</summary>
        IList<IEmployeePayrollDetailsLineBase> StandardPay { get; }

        /// <summary>The entitlement hours carried over, by payroll year and entitlement category.</summary>
        ICollection<IEntitlementAccrual> EntitlementAccruals { get; }
    }

    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2,
        Intermediate = 3
    }

    public enum EmploymentType
    {
        Unknown = 0,
        Full_Time = 1,
        Part_Time = 2,
        Casual = 3
    }

    public enum EmploymentCategory
    {
        Regular = 0,
        Voluntary_Agreement = 1,
        Seasonal = 2
    }

    public enum EmploymentStatus
    {
        None = 0,
        Superannuation_Guarantee_Charge_Percentage = 1,
        Working_Holiday_Maker = 2,
        Withholding_Variation = 3,
        Foreign_Resident = 4
    }

    public enum PaySlipDeliveryOptions
    {
        None = 0,
        Printed_Paper = 1,
        Email = 2,
        Portal = 3
    }

    public enum EmployeePayBasis
    {
        Salary = 1,
        Wage = 2,
        Hourly = Wage
    }

    public enum FrequencyOfPay
    {
        Weekly = 1,
        Fortnightly = 2,
        Monthly = 3,
        Quarterly = 4,
        Daily = 5
    }

    public enum IncomeStreamOptions
    {
        Salary_and_Wages = 1,
        Alienated_Personal_Services_Income = 2,
        Closely_Held_Payees_Business = 3,
        Normal_Business = 4,
        Australian_Business_Number = 5
    }
}

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    /// <summary>A line of a standard pay (an EmployeeStandardPayLine row); each kind names its payroll category.</summary>
    public interface IEmployeePayrollDetailsLineBase
    {
        /// <summary>A line not saved yet.</summary>
        bool IsNew { get; }

        /// <summary>Job record id; null for none.</summary>
        int? JobId { get; set; }
    }

    /// <summary>An hourly wage: hours at the category's rate.</summary>
    public interface IEmployeePayrollDetailsHourlyWagesLine : IEmployeePayrollDetailsLineBase
    {
        int HourlyWagesPayrollCategoryId { get; set; }

        decimal Hours { get; set; }

        decimal Amount { get; set; }
    }

    /// <summary>A salary wage: an amount.</summary>
    public interface IEmployeePayrollDetailsLine : IEmployeePayrollDetailsLineBase
    {
        int SalaryWagesPayrollCategoryId { get; set; }

        decimal Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsTaxLine : IEmployeePayrollDetailsLineBase
    {
        int TaxPayrollCategoryId { get; set; }
    }

    /// <summary>A deduction the pay calculates.</summary>
    public interface IEmployeePayrollDetailsDeductionLine : IEmployeePayrollDetailsLineBase
    {
        int DeductionPayrollCategoryId { get; set; }
    }

    /// <summary>A deduction whose amount the user enters.</summary>
    public interface IEmployeePayrollDetailsUserDefinedDeductionLine : IEmployeePayrollDetailsLineBase
    {
        int DeductionPayrollCategoryId { get; set; }

        decimal Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsExpenseLine : IEmployeePayrollDetailsLineBase
    {
        int ExpensePayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsSuperannuationExpenseLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationExpensePayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationExpensePayrollCategoryId { get; set; }

        decimal Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionBeforeTaxPayrollCategoryId { get; set; }

        decimal Amount { get; set; }
    }

    public interface IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionAfterTaxPayrollCategoryId { get; set; }
    }

    public interface IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine : IEmployeePayrollDetailsLineBase
    {
        int SuperannuationDeductionAfterTaxPayrollCategoryId { get; set; }

        decimal Amount { get; set; }
    }

    /// <summary>An entitlement that accrues as the pay calculates.</summary>
    public interface IEmployeePayrollDetailsEntitlementLine : IEmployeePayrollDetailsLineBase
    {
        int EntitlementPayrollCategoryId { get; set; }
    }

    /// <summary>An entitlement whose hours the user enters.</summary>
    public interface IEmployeePayrollDetailsUserDefinedEntitlementLine : IEmployeePayrollDetailsLineBase
    {
        int EntitlementPayrollCategoryId { get; set; }

        decimal Hours { get; set; }
    }

    /// <summary>An employee's hours of an entitlement in a payroll year (an EntitlementAccrual row).</summary>
    public interface IEntitlementAccrual
    {
        int EntitlementPayrollCategoryId { get; }

        int PayrollYear { get; }

        decimal CarryOver { get; set; }
    }

    /// <summary>Wage types (PayrollCategory.WageType) as the standard pay compares them.</summary>
    public static class WageType
    {
        public const int Hourly = (int)Enums.Payroll.WagePayrollCategoryType.WorkHoursWage;
        public const int Salary = (int)Enums.Payroll.WagePayrollCategoryType.FixedSalaryWage;
    }

    /// <summary>Wage types as the costing of an hourly wage compares them.</summary>
    public static class CostingWageType
    {
        public const int Hourly = WageType.Hourly;
        public const int Salary = WageType.Salary;
    }

    /// <summary>The calculation basis (PayrollCategory.CalculationBasis) of a superannuation category whose amount the user enters.</summary>
    public static class PayrollCalculationBasis
    {
        public const int Amount = (int)Enums.Payroll.SuperannuationCalculationBasis.FlatRateFromQuantity;
    }

    /// <summary>The calculation basis of a deduction whose amount the user enters.</summary>
    public static class PayrollCalculationType
    {
        public const int Formula = (int)Enums.Payroll.DeductionCalculationBasis.FlatRateFromQuantity;
    }

    /// <summary>The calculation basis of an entitlement whose hours the user enters.</summary>
    public static class PayrollCategoryCalculationBasis
    {
        public const int DaysRequired = (int)Enums.Payroll.EntitlementCalculationBasis.FlatRateFromQuantity;
    }

    /// <summary>The company file's payroll settings (the PayrollInformation row).</summary>
    public interface IPayrollSettings
    {
        int CurrentYear { get; }
    }
}

namespace VALNEVIK.Huxley.API.Enums
{
    /// <summary>The kind of a standard pay line as the pay treats it.</summary>
    public enum EmployeePayrollDetailsLineTypes
    {
        WageLine = 1,
        AdditionLine = 2,
        DeductionLine = 3,
        SuperannuationLine = 4,
        TaxPayrollCategory = 5,
        ReportableAmountsLine = 6,
        PaymentSummaryOtherLine = 7,
        ExpenseLine = 8,
        LeaveLine = 9,
        TaxableAllowancePayrollCategory = 10,
        TaxableBenefitPayrollCategory = 11,
        LeaveEntitlement = 12,
        LeaveCarryOver = 13,
        LeaveAccrual = 14
    }
}
