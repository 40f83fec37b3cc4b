// Stand-in for Huxley's employee payroll details object, the lines of its standard pay and its entitlement accruals.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class EmployeePayrollDetailsObject : BusinessObjectBase, IEmployeePayrollDetails
    {
        public int EmployeeId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public Gender EmployeeGender { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? TerminationDate { get; set; }
        public EmploymentType EmploymentBasis { get; set; }
        public EmploymentCategory EmploymentCategory { get; set; }
        public EmploymentStatus Status { get; set; }
        public int? EmploymentClassificationId { get; set; }
        public PaySlipDeliveryOptions PaySlipDelivery { get; set; }
        public string PaySlipEmail { get; set; }
        public EmployeePayBasis PayBasis { get; set; } = EmployeePayBasis.Salary;
        public decimal AnnualSalary { get; set; }
        public decimal HourlyRate { get; set; }
        public FrequencyOfPay PayFrequency { get; set; } = FrequencyOfPay.Weekly;
        public decimal WeeklyPayPeriodHours { get; set; }
        public int WagesExpenseAccountId { get; set; }
        public int? SuperannuationFundId { get; set; }
        public string SuperannuationFundMembershipNumber { get; set; }
        public string TaxFileNumber { get; set; }
        public int? TaxTableId { get; set; }
        public decimal WithholdingVariationRate { get; set; }
        public decimal TotalRebates { get; set; }
        public decimal ExtraTax { get; set; }
        public decimal BillingRate { get; set; }
        public decimal CostPerHour { get; set; }
        public string OriginCountry { get; set; }
        public IncomeStreamOptions? IncomeStream { get; set; }
        public int? CategoryId { get; set; }
        public string Memo { get; set; }
        public IList<IEmployeePayrollDetailsLineBase> StandardPay { get; } = new List<IEmployeePayrollDetailsLineBase>();
        public ICollection<IEntitlementAccrual> EntitlementAccruals { get; } = new List<IEntitlementAccrual>();
    }

    /// <summary>A standard pay line: its kind (the class), payroll category, hours, amount and job.</summary>
    internal abstract class StandardPayLineObject : IEmployeePayrollDetailsLineBase
    {
        private static readonly Dictionary<string, Func<StandardPayLineObject>> Kinds = new Dictionary<string, Func<StandardPayLineObject>>
        {
            [nameof(HourlyWagesLine)] = () => new HourlyWagesLine(),
            [nameof(SalaryWagesLine)] = () => new SalaryWagesLine(),
            [nameof(TaxLine)] = () => new TaxLine(),
            [nameof(DeductionLine)] = () => new DeductionLine(),
            [nameof(UserDefinedDeductionLine)] = () => new UserDefinedDeductionLine(),
            [nameof(ExpenseLine)] = () => new ExpenseLine(),
            [nameof(SuperannuationExpenseLine)] = () => new SuperannuationExpenseLine(),
            [nameof(UserDefinedSuperannuationExpenseLine)] = () => new UserDefinedSuperannuationExpenseLine(),
            [nameof(SuperannuationDeductionBeforeTaxLine)] = () => new SuperannuationDeductionBeforeTaxLine(),
            [nameof(UserDefinedSuperannuationDeductionBeforeTaxLine)] = () => new UserDefinedSuperannuationDeductionBeforeTaxLine(),
            [nameof(SuperannuationDeductionAfterTaxLine)] = () => new SuperannuationDeductionAfterTaxLine(),
            [nameof(UserDefinedSuperannuationDeductionAfterTaxLine)] = () => new UserDefinedSuperannuationDeductionAfterTaxLine(),
            [nameof(EntitlementLine)] = () => new EntitlementLine(),
            [nameof(UserDefinedEntitlementLine)] = () => new UserDefinedEntitlementLine()
        };

        public int RecordId { get; set; }
        public bool IsNew => RecordId == 0;
        public int? JobId { get; set; }
        public int CategoryId { get; set; }
        public decimal Hours { get; set; }
        public decimal Amount { get; set; }

        /// <summary>How the pay treats the line.</summary>
        public abstract EmployeePayrollDetailsLineTypes Type { get; }

        public static StandardPayLineObject Create(string kind) => Kinds.TryGetValue(kind ?? string.Empty, out var create) ? create() : null;
    }

    internal sealed class HourlyWagesLine : StandardPayLineObject, IEmployeePayrollDetailsHourlyWagesLine
    {
        public int HourlyWagesPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.WageLine;
    }

    internal sealed class SalaryWagesLine : StandardPayLineObject, IEmployeePayrollDetailsLine
    {
        public int SalaryWagesPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.WageLine;
    }

    internal sealed class TaxLine : StandardPayLineObject, IEmployeePayrollDetailsTaxLine
    {
        public int TaxPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.TaxPayrollCategory;
    }

    internal sealed class DeductionLine : StandardPayLineObject, IEmployeePayrollDetailsDeductionLine
    {
        public int DeductionPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.DeductionLine;
    }

    internal sealed class UserDefinedDeductionLine : StandardPayLineObject, IEmployeePayrollDetailsUserDefinedDeductionLine
    {
        public int DeductionPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.DeductionLine;
    }

    internal sealed class ExpenseLine : StandardPayLineObject, IEmployeePayrollDetailsExpenseLine
    {
        public int ExpensePayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.ExpenseLine;
    }

    internal sealed class SuperannuationExpenseLine : StandardPayLineObject, IEmployeePayrollDetailsSuperannuationExpenseLine
    {
        public int SuperannuationExpensePayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.SuperannuationLine;
    }

    internal sealed class UserDefinedSuperannuationExpenseLine : StandardPayLineObject, IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine
    {
        public int SuperannuationExpensePayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.SuperannuationLine;
    }

    internal sealed class SuperannuationDeductionBeforeTaxLine : StandardPayLineObject, IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine
    {
        public int SuperannuationDeductionBeforeTaxPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.SuperannuationLine;
    }

    internal sealed class UserDefinedSuperannuationDeductionBeforeTaxLine : StandardPayLineObject, IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine
    {
        public int SuperannuationDeductionBeforeTaxPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.SuperannuationLine;
    }

    internal sealed class SuperannuationDeductionAfterTaxLine : StandardPayLineObject, IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine
    {
        public int SuperannuationDeductionAfterTaxPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.SuperannuationLine;
    }

    internal sealed class UserDefinedSuperannuationDeductionAfterTaxLine : StandardPayLineObject, IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine
    {
        public int SuperannuationDeductionAfterTaxPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.SuperannuationLine;
    }

    internal sealed class EntitlementLine : StandardPayLineObject, IEmployeePayrollDetailsEntitlementLine
    {
        public int EntitlementPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.LeaveAccrual;
    }

    internal sealed class UserDefinedEntitlementLine : StandardPayLineObject, IEmployeePayrollDetailsUserDefinedEntitlementLine
    {
        public int EntitlementPayrollCategoryId { get => CategoryId; set => CategoryId = value; }
        public override EmployeePayrollDetailsLineTypes Type => EmployeePayrollDetailsLineTypes.LeaveAccrual;
    }

    internal sealed class EntitlementAccrualObject : IEntitlementAccrual
    {
        public int RecordId { get; set; }
        public int EntitlementPayrollCategoryId { get; set; }
        public int PayrollYear { get; set; }
        public decimal CarryOver { get; set; }
    }

    internal sealed class PayrollSettingsObject : IPayrollSettings
    {
        public int CurrentYear { get; set; }
    }
}
