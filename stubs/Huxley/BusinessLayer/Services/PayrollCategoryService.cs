// Stand-in for Huxley's wage payroll category service. Rows written per wage category:
//   PayrollCategory {RecordId, Uid, ChangeCtr, LastModified, Type (1, wage), Description, StpCategory, IsSystem, AccountId,
//                    WageType, PayRate, FixedHourlyPayRate, PayRateMultiplier, AutoAdjustBase}
//   PayrollCategoryExemption {RecordId, PayrollCategoryId, ExemptPayrollCategoryId}, one per category the wages are exempt from.
// A category's name is required and unique among the payroll categories; a fixed hourly rate and a multiplier are not negative;
// a system category or one an employee's standard pay (EmployeeStandardPayLine rows) uses is not deleted.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class WagesPayrollCategoryService : BusinessObjectService<IWagesPayrollCategory, WagesPayrollCategoryObject>, IWagesPayrollCategoryService, IValidator
    {
        private const int MaxDescriptionLength = 31;

        public WagesPayrollCategoryService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "PayrollCategory";

        protected override string ObjectName => "wage category";

        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == (int)PayrollCategoryType.Wage);

        public override IWagesPayrollCategory GetNewItem() => new WagesPayrollCategoryObject();

        public IEnumerable<IValidationResult> Validate(object businessObject)
        {
            var category = (WagesPayrollCategoryObject)businessObject;
            lock (Store.SyncRoot)
            {
                var errors = new ValidationErrors(category);
                Validate(category, category.Id == 0 ? null : FindRow(category.Id), errors);
                return errors.Results;
            }
        }

        protected override WagesPayrollCategoryObject Load(JObject row)
        {
            var category = Identify(new WagesPayrollCategoryObject(), row);
            category.Description = row.GetString("Description");
            category.StpCategory = (STPCategory)(row.GetInt("StpCategory") ?? 0);
            category.IsSystem = row.GetBool("IsSystem");
            category.AccountId = row.GetInt("AccountId");
            category.WageType = (WagePayrollCategoryType)(row.GetInt("WageType") ?? (int)WagePayrollCategoryType.WorkHoursWage);
            category.PayRate = (HourlyWagesPayRate)(row.GetInt("PayRate") ?? (int)HourlyWagesPayRate.RegularRate);
            category.FixedHourlyPayRate = row.GetDecimal("FixedHourlyPayRate");
            category.PayRateMultiplier = row.GetDecimal("PayRateMultiplier");
            category.AutoAdjustBase = row.GetBool("AutoAdjustBase");
            foreach (var exemption in Rows.Where(Store, "PayrollCategoryExemption", "PayrollCategoryId", category.Id))
            {
                var exempt = Rows.ById(Store, EntityName, exemption.GetInt("ExemptPayrollCategoryId"));
                category.ExemptPayrollCategories.Add(new WagesExemptPayrollCategoryRefVO
                {
                    PayrollCategoryId = exempt?.GetInt("RecordId") ?? 0,
                    PayrollCategoryTypeEnum = exempt?.GetInt("Type") == (int)PayrollCategoryType.Deduction ? WagesExemptPayrollCategoryType.PreTaxDeduction : WagesExemptPayrollCategoryType.Fringe
                });
            }

            return category;
        }

        protected override void Validate(WagesPayrollCategoryObject category, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(category.Description, nameof(IWagesPayrollCategory.Description));
            errors.MaxLength(category.Description, MaxDescriptionLength, nameof(IWagesPayrollCategory.Description));
            if (!string.IsNullOrWhiteSpace(category.Description)
                && Store.Rows(EntityName).Any(r => r.GetInt("RecordId") != category.Id && string.Equals(r.GetString("Description"), category.Description.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(IWagesPayrollCategory.Description), $"Another payroll category is named {category.Description}.");
            if (category.FixedHourlyPayRate < 0)
                errors.Add(ValidationCodes.InvalidValue, nameof(IWagesPayrollCategory.FixedHourlyPayRate), "The fixed hourly rate is negative.");
            if (category.PayRateMultiplier < 0)
                errors.Add(ValidationCodes.InvalidValue, nameof(IWagesPayrollCategory.PayRateMultiplier), "The regular rate multiplier is negative.");
        }

        protected override void Write(WagesPayrollCategoryObject category, JObject row, bool isNew)
        {
            row.Set("Type", (int)PayrollCategoryType.Wage);
            row.Set("Description", category.Description.Trim());
            row.Set("StpCategory", (int)category.StpCategory);
            row.Set("IsSystem", category.IsSystem);
            row.Set("AccountId", category.AccountId);
            row.Set("WageType", (int)category.WageType);
            row.Set("PayRate", (int)category.PayRate);
            row.Set("FixedHourlyPayRate", category.FixedHourlyPayRate);
            row.Set("PayRateMultiplier", category.PayRateMultiplier);
            row.Set("AutoAdjustBase", category.AutoAdjustBase);

            var id = row.GetInt("RecordId").Value;
            Rows.DeleteWhere(Store, "PayrollCategoryExemption", "PayrollCategoryId", id);
            foreach (var exemption in category.ExemptPayrollCategories)
            {
                var exemptionRow = Rows.New(Store, "PayrollCategoryExemption", false);
                exemptionRow.Set("PayrollCategoryId", id);
                exemptionRow.Set("ExemptPayrollCategoryId", exemption.PayrollCategoryId);
            }
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (row.GetBool("IsSystem"))
                errors.Add(ValidationCodes.CannotDeleteSystemPayrollCategory, nameof(IWagesPayrollCategory.Description), "A system wage category cannot be deleted.");
            else if (Rows.IsReferenced(Store, "EmployeeStandardPayLine", "PayrollCategoryId", row.GetInt("RecordId").Value))
                errors.Add(ValidationCodes.CannotDeletePayrollCategoryOnStandardPays, nameof(IWagesPayrollCategory.Description), "The wage category is used in a standard pay.");
        }

        protected override void DeleteRows(JObject row)
            => Rows.DeleteWhere(Store, "PayrollCategoryExemption", "PayrollCategoryId", row.GetInt("RecordId").Value);
    }
}
