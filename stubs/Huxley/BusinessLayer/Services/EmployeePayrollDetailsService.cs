// Stand-in for Huxley's employee payroll details service and payroll settings service. Rows:
//   EmployeePayrollDetail  {RecordId, Uid, ChangeCtr, LastModified, EmployeeId (the employee's Card.RecordId), DateOfBirth, Gender,
//                           StartDate, TerminationDate, EmploymentBasis, EmploymentCategory, EmploymentStatus,
//                           EmploymentClassificationId, PaySlipDelivery, PaySlipEmail, PayBasis, AnnualSalary, HourlyRate,
//                           PayFrequency, WeeklyPayPeriodHours, WagesExpenseAccountId, SuperannuationFundId,
//                           SuperannuationFundMembershipNumber, TaxFileNumber, TaxTableId, WithholdingVariationRate, TotalRebates,
//                           ExtraTax, BillingRate, CostPerHour, OriginCountry, IncomeStream, CategoryId, Memo}, one per employee
//   EmployeeStandardPayLine {RecordId, EmployeePayrollDetailId, PayrollCategoryId, Kind (the line's kind), Type (how the pay
//                           treats it), Hours, Amount, JobId}, one per payroll category assigned to the employee
//   EntitlementAccrual     {RecordId, EmployeePayrollDetailId, PayrollCategoryId, PayrollYear, CarryOver, YearToDate}
//   PayrollInformation     {RecordId, CurrentPayrollYear} (read: the payroll settings)
// The card service makes an employee's row with the card; new payroll details of an employee that has a row without payroll
// details (no Uid) take that row. A salaried employee's standard pay has a system salary wage (Base Salary), an hourly
// employee's a system hourly wage (Base Hourly); the lines name payroll categories of the file.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;
using CardType = VALNEVIK.Huxley.API.Enums.CardType;
using ValidationErrorCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationErrorCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class EmployeePayrollDetailsService : BusinessObjectService<IEmployeePayrollDetails, EmployeePayrollDetailsObject>, IEmployeePayrollDetailsService
    {
        private const string Lines = "EmployeeStandardPayLine";
        private const string Accruals = "EntitlementAccrual";

        public EmployeePayrollDetailsService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "EmployeePayrollDetail";

        protected override string ObjectName => "employee payroll details";

        /// <summary>Payroll details are the rows that have been saved as payroll details (with a Uid).</summary>
        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetGuid("Uid") != null);

        public override IEmployeePayrollDetails GetNewItem() => new EmployeePayrollDetailsObject();

        public IEmployeePayrollDetailsLine GetNewSalaryLine() => new SalaryWagesLine();
        public IEmployeePayrollDetailsHourlyWagesLine GetNewHourlyLine() => new HourlyWagesLine();
        public IEmployeePayrollDetailsTaxLine GetNewTaxLine() => new TaxLine();
        public IEmployeePayrollDetailsDeductionLine GetNewDeductionLine() => new DeductionLine();
        public IEmployeePayrollDetailsUserDefinedDeductionLine GetNewUserDefinedDeductionLine() => new UserDefinedDeductionLine();
        public IEmployeePayrollDetailsExpenseLine GetNewExpenseLine() => new ExpenseLine();
        public IEmployeePayrollDetailsSuperannuationExpenseLine GetNewSuperannuationExpenseLine() => new SuperannuationExpenseLine();
        public IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine GetNewUserDefinedSuperannuationExpenseLine() => new UserDefinedSuperannuationExpenseLine();
        public IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine GetNewSuperannuationDeductionBeforeTaxLine() => new SuperannuationDeductionBeforeTaxLine();
        public IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine GetNewUserDefinedSuperannuationDeductionBeforeTaxLine() => new UserDefinedSuperannuationDeductionBeforeTaxLine();
        public IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine GetNewSuperannuationDeductionAfterTaxLine() => new SuperannuationDeductionAfterTaxLine();
        public IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine GetNewUserDefinedSuperannuationDeductionAfterTaxLine() => new UserDefinedSuperannuationDeductionAfterTaxLine();
        public IEmployeePayrollDetailsEntitlementLine GetNewEntitlementLine() => new EntitlementLine();
        public IEmployeePayrollDetailsUserDefinedEntitlementLine GetNewUserDefinedEntitlementLine() => new UserDefinedEntitlementLine();

        public IEntitlementAccrual GetNewEntitlementAccrual(int entitlementPayrollCategoryId, int payrollYear)
            => new EntitlementAccrualObject { EntitlementPayrollCategoryId = entitlementPayrollCategoryId, PayrollYear = payrollYear };

        protected override JObject NewRow(EmployeePayrollDetailsObject obj)
        {
            var row = Store.Rows(EntityName).FirstOrDefault(r => r.GetInt("EmployeeId") == obj.EmployeeId && r.GetGuid("Uid") == null);
            if (row == null)
                return base.NewRow(obj);
            row.Set("ChangeCtr", ChangeCounters.Next());
            return row;
        }

        protected override EmployeePayrollDetailsObject Load(JObject row)
        {
            var details = Identify(new EmployeePayrollDetailsObject(), row);
            details.EmployeeId = row.GetInt("EmployeeId") ?? 0;
            details.DateOfBirth = row.GetDate("DateOfBirth");
            details.EmployeeGender = (Gender)(row.GetInt("Gender") ?? 0);
            details.StartDate = row.GetDate("StartDate");
            details.TerminationDate = row.GetDate("TerminationDate");
            details.EmploymentBasis = (EmploymentType)(row.GetInt("EmploymentBasis") ?? 0);
            details.EmploymentCategory = (EmploymentCategory)(row.GetInt("EmploymentCategory") ?? 0);
            details.Status = (EmploymentStatus)(row.GetInt("EmploymentStatus") ?? 0);
            details.EmploymentClassificationId = row.GetInt("EmploymentClassificationId");
            details.PaySlipDelivery = (PaySlipDeliveryOptions)(row.GetInt("PaySlipDelivery") ?? 0);
            details.PaySlipEmail = row.GetString("PaySlipEmail");
            details.PayBasis = (EmployeePayBasis)(row.GetInt("PayBasis") ?? (int)EmployeePayBasis.Salary);
            details.AnnualSalary = row.GetDecimal("AnnualSalary");
            details.HourlyRate = row.GetDecimal("HourlyRate");
            details.PayFrequency = (FrequencyOfPay)(row.GetInt("PayFrequency") ?? (int)FrequencyOfPay.Weekly);
            details.WeeklyPayPeriodHours = row.GetDecimal("WeeklyPayPeriodHours");
            details.WagesExpenseAccountId = row.GetInt("WagesExpenseAccountId") ?? 0;
            details.SuperannuationFundId = row.GetInt("SuperannuationFundId");
            details.SuperannuationFundMembershipNumber = row.GetString("SuperannuationFundMembershipNumber");
            details.TaxFileNumber = row.GetString("TaxFileNumber");
            details.TaxTableId = row.GetInt("TaxTableId");
            details.WithholdingVariationRate = row.GetDecimal("WithholdingVariationRate");
            details.TotalRebates = row.GetDecimal("TotalRebates");
            details.ExtraTax = row.GetDecimal("ExtraTax");
            details.BillingRate = row.GetDecimal("BillingRate");
            details.CostPerHour = row.GetDecimal("CostPerHour");
            details.OriginCountry = row.GetString("OriginCountry");
            details.IncomeStream = (IncomeStreamOptions?)row.GetInt("IncomeStream");
            details.CategoryId = row.GetInt("CategoryId");
            details.Memo = row.GetString("Memo");

            foreach (var lineRow in Rows.Where(Store, Lines, "EmployeePayrollDetailId", details.Id))
            {
                var line = StandardPayLineObject.Create(lineRow.GetString("Kind"));
                if (line == null)
                    continue;
                line.RecordId = lineRow.GetInt("RecordId").Value;
                line.CategoryId = lineRow.GetInt("PayrollCategoryId") ?? 0;
                line.Hours = lineRow.GetDecimal("Hours");
                line.Amount = lineRow.GetDecimal("Amount");
                line.JobId = lineRow.GetInt("JobId");
                details.StandardPay.Add(line);
            }

            foreach (var accrualRow in Rows.Where(Store, Accruals, "EmployeePayrollDetailId", details.Id))
                details.EntitlementAccruals.Add(new EntitlementAccrualObject
                {
                    RecordId = accrualRow.GetInt("RecordId").Value,
                    EntitlementPayrollCategoryId = accrualRow.GetInt("PayrollCategoryId") ?? 0,
                    PayrollYear = accrualRow.GetInt("PayrollYear") ?? 0,
                    CarryOver = accrualRow.GetDecimal("CarryOver")
                });
            return details;
        }

        protected override void Validate(EmployeePayrollDetailsObject details, JObject existingRow, ValidationErrors errors)
        {
            if (Rows.ById(Store, "Card", details.EmployeeId)?.GetInt("CardType") != (int)CardType.Employee)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IEmployeePayrollDetails.EmployeeId), $"There is no employee {details.EmployeeId}.");
            else if (ObjectRows.Any(r => r.GetInt("EmployeeId") == details.EmployeeId && r.GetInt("RecordId") != details.Id))
                errors.Add(ValidationCodes.DuplicateValue, nameof(IEmployeePayrollDetails.EmployeeId), $"Employee {details.EmployeeId} already has payroll details.");

            if (details.WagesExpenseAccountId != 0 && Rows.ById(Store, "Account", details.WagesExpenseAccountId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IEmployeePayrollDetails.WagesExpenseAccountId), $"There is no account {details.WagesExpenseAccountId}.");
            foreach (var line in details.StandardPay.Cast<StandardPayLineObject>().Where(l => Rows.ById(Store, "PayrollCategory", l.CategoryId) == null))
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IEmployeePayrollDetails.StandardPay), $"There is no payroll category {line.CategoryId}.");

            // The base wage of the pay basis: a system wage category of its wage type.
            if (existingRow == null || details.StandardPay.Count == 0)
                return;
            var systemWages = details.StandardPay.OfType<HourlyWagesLine>().Cast<StandardPayLineObject>().Concat(details.StandardPay.OfType<SalaryWagesLine>())
                .Select(l => Rows.ById(Store, "PayrollCategory", l.CategoryId))
                .Where(c => c != null && c.GetBool("IsSystem"))
                .Select(c => c.GetInt("WageType"))
                .ToList();
            if (details.PayBasis == EmployeePayBasis.Salary && !systemWages.Contains(WageType.Salary))
                errors.Add(ValidationErrorCodes.PayrollSalariedEmployeesMustBeLinkedToBaseSalaryWageCategory, nameof(IEmployeePayrollDetails.StandardPay), "A salaried employee is paid the base salary.");
            if (details.PayBasis == EmployeePayBasis.Wage && !systemWages.Contains(WageType.Hourly))
                errors.Add(ValidationErrorCodes.PayrollHourlyEmployeesMustBeLinkedToBaseHourlyWageCategory, nameof(IEmployeePayrollDetails.StandardPay), "An hourly employee is paid the base hourly wage.");
        }

        protected override void Write(EmployeePayrollDetailsObject details, JObject row, bool isNew)
        {
            row.Set("EmployeeId", details.EmployeeId);
            row.Set("DateOfBirth", details.DateOfBirth);
            row.Set("Gender", (int)details.EmployeeGender);
            row.Set("StartDate", details.StartDate);
            row.Set("TerminationDate", details.TerminationDate);
            row.Set("EmploymentBasis", (int)details.EmploymentBasis);
            row.Set("EmploymentCategory", (int)details.EmploymentCategory);
            row.Set("EmploymentStatus", (int)details.Status);
            row.Set("EmploymentClassificationId", details.EmploymentClassificationId);
            row.Set("PaySlipDelivery", (int)details.PaySlipDelivery);
            row.Set("PaySlipEmail", details.PaySlipEmail);
            row.Set("PayBasis", (int)details.PayBasis);
            row.Set("AnnualSalary", details.AnnualSalary);
            row.Set("HourlyRate", details.HourlyRate);
            row.Set("PayFrequency", (int)details.PayFrequency);
            row.Set("WeeklyPayPeriodHours", details.WeeklyPayPeriodHours);
            row.Set("WagesExpenseAccountId", details.WagesExpenseAccountId == 0 ? (int?)null : details.WagesExpenseAccountId);
            row.Set("SuperannuationFundId", details.SuperannuationFundId);
            row.Set("SuperannuationFundMembershipNumber", details.SuperannuationFundMembershipNumber);
            row.Set("TaxFileNumber", details.TaxFileNumber);
            row.Set("TaxTableId", details.TaxTableId);
            row.Set("WithholdingVariationRate", details.WithholdingVariationRate);
            row.Set("TotalRebates", details.TotalRebates);
            row.Set("ExtraTax", details.ExtraTax);
            row.Set("BillingRate", details.BillingRate);
            row.Set("CostPerHour", details.CostPerHour);
            row.Set("OriginCountry", details.OriginCountry);
            row.Set("IncomeStream", (int?)details.IncomeStream);
            row.Set("CategoryId", details.CategoryId);
            row.Set("Memo", details.Memo);

            var id = row.GetInt("RecordId").Value;
            var lines = details.StandardPay.Cast<StandardPayLineObject>().ToList();
            foreach (var stale in Rows.Where(Store, Lines, "EmployeePayrollDetailId", id).Where(r => lines.All(l => l.RecordId != r.GetInt("RecordId"))).ToList())
                Store.Delete(Lines, stale);
            foreach (var line in lines)
            {
                var lineRow = Rows.ById(Store, Lines, line.IsNew ? (int?)null : line.RecordId) ?? Rows.New(Store, Lines, false);
                lineRow.Set("EmployeePayrollDetailId", id);
                lineRow.Set("PayrollCategoryId", line.CategoryId);
                lineRow.Set("Kind", line.GetType().Name);
                lineRow.Set("Type", (int)line.Type);
                lineRow.Set("Hours", line.Hours);
                lineRow.Set("Amount", line.Amount);
                lineRow.Set("JobId", line.JobId);
                line.RecordId = lineRow.GetInt("RecordId").Value;
            }

            foreach (var accrual in details.EntitlementAccruals.Cast<EntitlementAccrualObject>())
            {
                var accrualRow = Rows.ById(Store, Accruals, accrual.RecordId == 0 ? (int?)null : accrual.RecordId) ?? Rows.New(Store, Accruals, false);
                accrualRow.Set("EmployeePayrollDetailId", id);
                accrualRow.Set("PayrollCategoryId", accrual.EntitlementPayrollCategoryId);
                accrualRow.Set("PayrollYear", accrual.PayrollYear);
                accrualRow.Set("CarryOver", accrual.CarryOver);
                accrual.RecordId = accrualRow.GetInt("RecordId").Value;
            }
        }

        protected override void DeleteRows(JObject row)
        {
            Rows.DeleteWhere(Store, Lines, "EmployeePayrollDetailId", row.GetInt("RecordId").Value);
            Rows.DeleteWhere(Store, Accruals, "EmployeePayrollDetailId", row.GetInt("RecordId").Value);
        }
    }

    internal sealed class PayrollSettingsService : IPayrollSettingsService
    {
        private readonly CompanyFile _companyFile;

        public PayrollSettingsService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public IPayrollSettings GetPayrollSettings()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("PayrollInformation").FirstOrDefault();
                return row?.GetInt("CurrentPayrollYear") is int year ? new PayrollSettingsObject { CurrentYear = year } : null;
            }
        }
    }
}
