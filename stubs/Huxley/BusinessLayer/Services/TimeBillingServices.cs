// Stand-in for Huxley's time billing services: activities (with their detail container and the rate a new slip gets) and
// activity slips. Rows written:
//   Activity     {RecordId, Uid, ChangeCtr, LastModified, Identifier, Name, Description, IsVisible, Chargeable, ActivityUnit
//                 (0 hour, 1 unit), UnitDescription, UseDescriptionOnSales, IncomeAccountId, SoldTaxCodeId, RateToUse (the
//                 ActivityRateSource), Rate}; its ID is unique; one used by slips or sale lines keeps its type and status and is
//                 not deleted.
//   ActivitySlip {RecordId, Uid, ChangeCtr, LastModified, Identifier (numbered 00000001 on when not given), Date,
//                 ProviderCardId (an employee or supplier Card), CustomerId, ActivityId, JobId, UnitCount, Rate, AdjustmentCount,
//                 AdjustmentAmount, AlreadyBilledCount, AlreadyBilledAmount, Notes, StartStopDescription, StartTime, EndTime,
//                 ElapsedTime, HourlySalaryPayrollCategoryId (the hourly wage category an employee is paid the hours with),
//                 PaidToEmployeeAmount}; a slip paid to the employee or billed is not deleted.
// Reads Account (an activity's income account: income or other income), TaxCode, Card, Job, PayrollCategory, the rows
// an employee's payroll categories are read from (TimesheetRows), CustomerSellingDetail (a customer's billing rate) and
// BusinessEventLine (sale lines of an activity).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Services.API.TimeBilling.Services;
using VALNEVIK.Huxley.Utilities.Extensions;
using CardType = VALNEVIK.Huxley.API.Enums.CardType;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class ActivityService : BusinessObjectService<IActivity, ActivityObject>, IActivityService, ISAPIActivityService
    {
        private const int MaxIdentifierLength = 30;
        private const int MaxNameLength = 30;

        public ActivityService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Activity";

        protected override string ObjectName => "activity";

        public override IActivity GetNewItem() => new ActivityObject();

        public decimal GetDefaultRate(IDataSession dataSession, int activityId, int providerCardId, int? customerId)
        {
            var activity = FindRow(activityId) ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no activity {activityId}.");
            switch ((ActivityRateSource)(activity.GetInt("RateToUse") ?? 0))
            {
                case ActivityRateSource.Flatrate:
                    return activity.GetDecimal("Rate");
                case ActivityRateSource.CustomerRate:
                case ActivityRateSource.CustomerProjectRate:
                    return Store.Rows("CustomerSellingDetail").FirstOrDefault(r => customerId != null && r.GetInt("CustomerId") == customerId)?.GetDecimal("BillingRate") ?? 0;
                default:
                    return 0;
            }
        }

        protected override ActivityObject Load(JObject row)
        {
            var activity = Identify(new ActivityObject(), row);
            activity.Identifier = row.GetString("Identifier");
            activity.Name = row.GetString("Name");
            activity.Description = row.GetString("Description");
            activity.IsVisible = row.GetBool("IsVisible", true);
            activity.Chargeable = row.GetBool("Chargeable");
            activity.ActivityUnitType = (ActivityUnit)(row.GetInt("ActivityUnit") ?? 0);
            activity.UnitDescription = row.GetString("UnitDescription");
            activity.UseDescriptionOnSales = row.GetBool("UseDescriptionOnSales");
            activity.IncomeAccountId = row.GetInt("IncomeAccountId");
            activity.SoldTaxCodeId = row.GetInt("SoldTaxCodeId");
            activity.ActivityRateType = (ActivityRateSource)(row.GetInt("RateToUse") ?? 0);
            activity.Rate = row.GetDecimal("Rate");
            return activity;
        }

        protected override void Validate(ActivityObject activity, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(activity.Identifier, nameof(IActivity.Identifier));
            errors.MaxLength(activity.Identifier, MaxIdentifierLength, nameof(IActivity.Identifier));
            errors.Required(activity.Name, nameof(IActivity.Name));
            errors.MaxLength(activity.Name, MaxNameLength, nameof(IActivity.Name));
            if (!string.IsNullOrWhiteSpace(activity.Identifier)
                && ObjectRows.Any(r => r.GetInt("RecordId") != activity.Id && string.Equals(r.GetString("Identifier"), activity.Identifier.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DisplayIDAlreadyExists, nameof(IActivity.Identifier), $"Another activity has the ID {activity.Identifier}.");

            if (activity.Chargeable)
            {
                var account = Rows.ById(Store, "Account", activity.IncomeAccountId);
                var type = (AccountType?)account?.GetInt("AcctType");
                if (account == null || account.GetBool("IsHeader") || (type != AccountType.Income && type != AccountType.OtherIncome))
                    errors.Add(ValidationCodes.RecordTypeToAccountTypeMapping, nameof(IActivity.IncomeAccountId), "The income account of a chargeable activity must be an income detail account.");
                if (Rows.ById(Store, "TaxCode", activity.SoldTaxCodeId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(IActivity.SoldTaxCodeId), $"There is no tax code {activity.SoldTaxCodeId}.");
            }

            if (existingRow != null && IsUsed(activity.Id))
            {
                if ((int)activity.ActivityUnitType != (existingRow.GetInt("ActivityUnit") ?? 0))
                    errors.Add(ValidationCodes.ActivityTypeCannotBeChangedIfActivityWasUsedForTimeBilling, nameof(IActivity.ActivityUnitType), "The activity is used by slips or sales.");
                if (activity.Chargeable != existingRow.GetBool("Chargeable"))
                    errors.Add(ValidationCodes.ActivityStatusCannotBeChangedIfActivityWasUsedForTimeBilling, nameof(IActivity.Chargeable), "The activity is used by slips or sales.");
            }
        }

        protected override void Write(ActivityObject activity, JObject row, bool isNew)
        {
            row.Set("Identifier", activity.Identifier.Trim());
            row.Set("Name", activity.Name);
            row.Set("Description", activity.Description);
            row.Set("IsVisible", activity.IsVisible);
            row.Set("Chargeable", activity.Chargeable);
            row.Set("ActivityUnit", (int)activity.ActivityUnitType);
            row.Set("UnitDescription", activity.UnitDescription);
            row.Set("UseDescriptionOnSales", activity.Chargeable && activity.UseDescriptionOnSales);
            row.Set("IncomeAccountId", activity.Chargeable ? activity.IncomeAccountId : null);
            row.Set("SoldTaxCodeId", activity.Chargeable ? activity.SoldTaxCodeId : null);
            row.Set("RateToUse", activity.Chargeable ? (int)activity.ActivityRateType : (int)ActivityRateSource.NoRate);
            row.Set("Rate", activity.Chargeable ? activity.Rate : 0m);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (IsUsed(row.GetInt("RecordId").Value))
                errors.Add(ValidationCodes.ActivityWithProjectCannotBeDeleted, nameof(IActivity.Identifier), "The activity is used by slips or sales.");
        }

        private bool IsUsed(int activityId)
            => Rows.IsReferenced(Store, "ActivitySlip", "ActivityId", activityId) || Rows.IsReferenced(Store, "BusinessEventLine", "ActivityId", activityId);
    }

    internal sealed class ActivityDetailContainerService : IActivityDetailContainerService
    {
        private readonly ActivityService _activities;

        public ActivityDetailContainerService(CompanyFile companyFile)
        {
            _activities = new ActivityService(companyFile);
        }

        public void ProcessContainer(ActivityDetailContainer container, bool warningsAsErrors, out int updatedId)
        {
            var activity = container?.Activity ?? throw new ArgumentException("The container has no activity.", nameof(container));
            if (activity.IsNew)
                activity = _activities.InsertItem(activity, warningsAsErrors);
            else
                _activities.UpdateItem(activity, warningsAsErrors);
            updatedId = activity.Id;
        }
    }

    internal sealed class ActivitySlipService : BusinessObjectService<IActivitySlip, ActivitySlipObject>, IActivitySlipService, ISAPIActivitySlipService
    {
        private const int IdentifierDigits = 8;

        public ActivitySlipService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "ActivitySlip";

        protected override string ObjectName => "activity slip";

        public override IActivitySlip GetNewItem() => new ActivitySlipObject { Date = DateTime.Today };

        public IActivitySlip InsertItem(IDataSession dataSession, IActivitySlip item, bool validate, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Enumerable.Empty<IValidationResult>();
            return InsertItem(item);
        }

        public IActivitySlip InsertItem(IDataSession dataSession, IActivitySlip item, bool validate) => InsertItem(item);

        public bool DeleteItem(IDataSession dataSession, int id)
        {
            DeleteItem(id);
            return true;
        }

        public IEnumerable<IActivitySlip> GetItemsByDateRange(IDataSession dataSession, int providerCardId, DateTime from, DateTime to)
        {
            lock (Store.SyncRoot)
                return ObjectRows.Where(r => r.GetInt("ProviderCardId") == providerCardId && r.GetDate("Date") >= from.Date && r.GetDate("Date") <= to.Date)
                    .Select(Load).ToList<IActivitySlip>();
        }

        protected override ActivitySlipObject Load(JObject row)
        {
            var slip = Identify(new ActivitySlipObject(), row);
            slip.Identifier = row.GetString("Identifier");
            slip.Date = row.GetDate("Date") ?? DateTime.MinValue;
            slip.ProviderCardId = row.GetInt("ProviderCardId") ?? 0;
            slip.CustomerId = row.GetInt("CustomerId");
            slip.ActivityId = row.GetInt("ActivityId") ?? 0;
            slip.JobId = row.GetInt("JobId");
            slip.UnitCount = row.GetDecimal("UnitCount");
            slip.Rate = row.GetDecimal("Rate");
            slip.AdjustmentCount = row.GetDecimal("AdjustmentCount");
            slip.AdjustmentAmount = row.GetDecimal("AdjustmentAmount");
            slip.AlreadyBilledCount = row.GetDecimal("AlreadyBilledCount");
            slip.AlreadyBilledAmount = row.GetDecimal("AlreadyBilledAmount");
            slip.Notes = row.GetString("Notes");
            slip.StartStopDescription = row.GetString("StartStopDescription");
            slip.StartTime = row.GetDate("StartTime");
            slip.EndTime = row.GetDate("EndTime");
            slip.ElapsedTime = row.GetInt("ElapsedTime");
            slip.HourlySalaryPayrollCategoryId = row.GetInt("HourlySalaryPayrollCategoryId");
            slip.PaidToEmployeeAmount = row.GetDecimal("PaidToEmployeeAmount");
            return slip;
        }

        protected override void Validate(ActivitySlipObject slip, JObject existingRow, ValidationErrors errors)
        {
            var provider = Rows.ById(Store, "Card", slip.ProviderCardId);
            var providerType = (CardType?)provider?.GetInt("CardType");
            if (providerType != CardType.Employee && providerType != CardType.Supplier)
                errors.Add(ValidationCodes.ActivitySlipProviderShouldNotBeNull, nameof(IActivitySlip.ProviderCardId), "The provider must be an employee or a supplier.");

            var activity = Rows.ById(Store, "Activity", slip.ActivityId);
            if (activity == null)
                errors.Add(ValidationCodes.ActivitySlipActivityShouldNotBeNull, nameof(IActivitySlip.ActivityId), "The slip names no activity of the company file.");

            if (slip.CustomerId != null && (CardType?)Rows.ById(Store, "Card", slip.CustomerId)?.GetInt("CardType") != CardType.Customer)
                errors.Add(ValidationCodes.ActivitySlipCustomerIsInvalid, nameof(IActivitySlip.CustomerId), $"There is no customer {slip.CustomerId}.");
            else if (slip.CustomerId == null && activity != null && activity.GetBool("Chargeable"))
                errors.Add(ValidationCodes.CustomerMustBeSpecified, nameof(IActivitySlip.CustomerId), "A slip of a chargeable activity names its customer.");

            var jobId = TimesheetRows.JobIdOrNull(slip.JobId);
            var job = Rows.ById(Store, "Job", jobId);
            if (jobId != null && job == null)
                errors.Add(ValidationCodes.ActivitySlipJobIsInvalid, nameof(IActivitySlip.JobId), $"There is no job {jobId}.");
            else if (job != null && !job.GetBool("IsActive", true))
                errors.Add(ValidationCodes.ActivitySlipJobIsInactive, nameof(IActivitySlip.JobId), "The job is inactive.");

            if (slip.HourlySalaryPayrollCategoryId != null)
            {
                if (providerType != CardType.Employee)
                    errors.Add(ValidationCodes.ActivitySlipSalaryPayrollCategoryDoesNotMatch, nameof(IActivitySlip.HourlySalaryPayrollCategoryId), "Only an employee's slip is paid with a payroll category.");
                else if (!TimesheetRows.IsHourlyWageCategory(Store, slip.HourlySalaryPayrollCategoryId.Value))
                    errors.Add(ValidationCodes.ActivitySlipsCanOnlyHaveHourlyPayrollCategories, nameof(IActivitySlip.HourlySalaryPayrollCategoryId), "The payroll category must be an hourly wage category.");
                else if (!TimesheetRows.IsAllocatedTo(Store, slip.ProviderCardId, slip.HourlySalaryPayrollCategoryId.Value))
                    errors.Add(ValidationCodes.PayrollCategoryNotAllocatedToEmployeeCard, nameof(IActivitySlip.HourlySalaryPayrollCategoryId), "The payroll category is not one of the employee's.");
                if (activity != null && activity.GetInt("ActivityUnit") == (int)ActivityUnit.Unit)
                    errors.Add(ValidationCodes.OnlyHourlyActivitiesAllowed, nameof(IActivitySlip.ActivityId), "Only an hourly activity's slip is paid as hours.");
            }
        }

        protected override void Write(ActivitySlipObject slip, JObject row, bool isNew)
        {
            row.Set("Identifier", string.IsNullOrWhiteSpace(slip.Identifier) ? row.GetString("Identifier") ?? NextIdentifier() : slip.Identifier.Trim());
            row.Set("Date", slip.Date.Date);
            row.Set("ProviderCardId", slip.ProviderCardId);
            row.Set("CustomerId", slip.CustomerId);
            row.Set("ActivityId", slip.ActivityId);
            row.Set("JobId", TimesheetRows.JobIdOrNull(slip.JobId));
            row.Set("UnitCount", slip.UnitCount);
            row.Set("Rate", slip.Rate);
            row.Set("AdjustmentCount", slip.AdjustmentCount);
            row.Set("AdjustmentAmount", slip.AdjustmentAmount);
            row.Set("AlreadyBilledCount", slip.AlreadyBilledCount);
            row.Set("AlreadyBilledAmount", slip.AlreadyBilledAmount);
            row.Set("Notes", slip.Notes);
            row.Set("StartStopDescription", slip.StartStopDescription);
            row.Set("StartTime", slip.StartTime);
            row.Set("EndTime", slip.EndTime);
            row.Set("ElapsedTime", slip.ElapsedTime);
            row.Set("HourlySalaryPayrollCategoryId", slip.HourlySalaryPayrollCategoryId);
            row.Set("PaidToEmployeeAmount", slip.PaidToEmployeeAmount);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (row.GetDecimal("PaidToEmployeeAmount") != 0 || row.GetDecimal("AlreadyBilledAmount") != 0)
                errors.Add(ValidationCodes.RecordInUse, nameof(IActivitySlip.Identifier), "The slip has been paid or billed.");
        }

        /// <summary>The number after the largest numeric slip number, as eight digits.</summary>
        private string NextIdentifier()
        {
            var last = ObjectRows.Select(r => long.TryParse(r.GetString("Identifier"), out var n) ? n : 0).DefaultIfEmpty(0).Max();
            return (last + 1).ToString(new string('0', IdentifierDigits), CultureInfo.InvariantCulture);
        }
    }
}
