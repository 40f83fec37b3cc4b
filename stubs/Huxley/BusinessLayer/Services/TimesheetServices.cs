// Stand-in for Huxley's timesheet services: timesheet entries, the pending pays (employee payment templates) whose time
// allocations name entries and activity slips, and the check that payroll is set up. Rows written:
//   TimesheetEntry {RecordId, Uid, ChangeCtr, LastModified, EmployeeId (an employee Card), Date, HourlyWagesPayrollCategoryId
//                   (an hourly wage category of the employee's), Hours, HoursPaid (hours paid so far: set by pays), CustomerId,
//                   JobId, Notes}
//   TimeAllocation {RecordId, EmployeePaymentTemplateId, TimesheetEntryId, ActivitySlipId}: rows of a pending pay
//                   (EmployeePaymentTemplate {RecordId, ChangeCtr, EmployeeId}) that a save of the pay deletes when it drops them.
// An employee's payroll categories are those of the standard pay (EmployeeStandardPayLine of the EmployeePayrollDetail
// whose EmployeeId is the card). Payroll is set up when the file has TaxTable rows and a PayrollInformation row with its
// CurrentPayrollYear.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.PayrollAU.Entities;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Utilities.Extensions;
using CardType = VALNEVIK.Huxley.API.Enums.CardType;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>What timesheet entries and activity slips check of an employee's payroll.</summary>
    internal static class TimesheetRows
    {
        /// <summary>A job record id, or null for none (0 names no job).</summary>
        public static int? JobIdOrNull(int? jobId) => jobId > 0 ? jobId : null;

        public static bool IsHourlyWageCategory(CompanyFileStore store, int payrollCategoryId)
        {
            var category = Rows.ById(store, "PayrollCategory", payrollCategoryId);
            return category != null && category.GetInt("Type") == (int)PayrollCategoryType.Wage
                && category.GetInt("WageType") == (int)WagePayrollCategoryType.WorkHoursWage;
        }

        /// <summary>True when the category is on the employee's standard pay.</summary>
        public static bool IsAllocatedTo(CompanyFileStore store, int employeeId, int payrollCategoryId)
            => store.Rows("EmployeePayrollDetail").Where(d => d.GetInt("EmployeeId") == employeeId)
                .Any(d => Rows.Where(store, "EmployeeStandardPayLine", "EmployeePayrollDetailId", d.GetInt("RecordId").Value)
                    .Any(l => l.GetInt("PayrollCategoryId") == payrollCategoryId));
    }

    internal sealed class TimesheetEntryService : BusinessObjectService<ITimesheetEntry, TimesheetEntryObject>, ISAPITimesheetEntryService
    {
        public TimesheetEntryService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "TimesheetEntry";

        protected override string ObjectName => "timesheet entry";

        public override ITimesheetEntry GetNewItem() => new TimesheetEntryObject { Date = DateTime.Today };

        public ITimesheetEntry InsertItem(IDataSession dataSession, ITimesheetEntry item, bool validate, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Enumerable.Empty<IValidationResult>();
            return InsertItem(item);
        }

        public ITimesheetEntry InsertItem(IDataSession dataSession, ITimesheetEntry item, bool validate) => InsertItem(item);

        public bool DeleteItem(IDataSession dataSession, int id)
        {
            DeleteItem(id);
            return true;
        }

        public IEnumerable<ITimesheetEntry> GetItemsByDateRange(IDataSession dataSession, int employeeId, DateTime from, DateTime to)
        {
            lock (Store.SyncRoot)
                return ObjectRows.Where(r => r.GetInt("EmployeeId") == employeeId && r.GetDate("Date") >= from.Date && r.GetDate("Date") <= to.Date)
                    .Select(Load).ToList<ITimesheetEntry>();
        }

        protected override TimesheetEntryObject Load(JObject row)
        {
            var entry = Identify(new TimesheetEntryObject(), row);
            entry.EmployeeId = row.GetInt("EmployeeId") ?? 0;
            entry.Date = row.GetDate("Date") ?? DateTime.MinValue;
            entry.HourlyWagesPayrollCategoryId = row.GetInt("HourlyWagesPayrollCategoryId") ?? 0;
            entry.Hours = row.GetDecimal("Hours");
            entry.HoursPaid = row.GetDecimal("HoursPaid");
            entry.CustomerId = row.GetInt("CustomerId");
            entry.JobId = row.GetInt("JobId");
            entry.Notes = row.GetString("Notes");
            return entry;
        }

        protected override void Validate(TimesheetEntryObject entry, JObject existingRow, ValidationErrors errors)
        {
            if ((CardType?)Rows.ById(Store, "Card", entry.EmployeeId)?.GetInt("CardType") != CardType.Employee)
                errors.Add(ValidationCodes.TimesheetMustBelongToEmployee, nameof(ITimesheetEntry.EmployeeId), $"There is no employee {entry.EmployeeId}.");
            else if (!TimesheetRows.IsHourlyWageCategory(Store, entry.HourlyWagesPayrollCategoryId))
                errors.Add(ValidationCodes.TimesheetsCanOnlyHaveHourlyPayrollCategories, nameof(ITimesheetEntry.HourlyWagesPayrollCategoryId), "The payroll category must be an hourly wage category.");
            else if (!TimesheetRows.IsAllocatedTo(Store, entry.EmployeeId, entry.HourlyWagesPayrollCategoryId))
                errors.Add(ValidationCodes.PayrollCategoryNotAllocatedToEmployeeCard, nameof(ITimesheetEntry.HourlyWagesPayrollCategoryId), "The payroll category is not one of the employee's.");

            if (entry.CustomerId != null && (CardType?)Rows.ById(Store, "Card", entry.CustomerId)?.GetInt("CardType") != CardType.Customer)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ITimesheetEntry.CustomerId), $"There is no customer {entry.CustomerId}.");
            var jobId = TimesheetRows.JobIdOrNull(entry.JobId);
            if (jobId != null && Rows.ById(Store, "Job", jobId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ITimesheetEntry.JobId), $"There is no job {jobId}.");
            if (entry.Hours < 0)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ITimesheetEntry.Hours), "The hours cannot be negative.");
            if (existingRow != null && existingRow.GetDecimal("HoursPaid") != 0)
                errors.Add(ValidationCodes.CannotModifiedProcessedTimesheet, nameof(ITimesheetEntry.Hours), "The entry has been paid.");
        }

        protected override void Write(TimesheetEntryObject entry, JObject row, bool isNew)
        {
            row.Set("EmployeeId", entry.EmployeeId);
            row.Set("Date", entry.Date.Date);
            row.Set("HourlyWagesPayrollCategoryId", entry.HourlyWagesPayrollCategoryId);
            row.Set("Hours", entry.Hours);
            row.Set("HoursPaid", entry.HoursPaid);
            row.Set("CustomerId", entry.CustomerId);
            row.Set("JobId", TimesheetRows.JobIdOrNull(entry.JobId));
            row.Set("Notes", entry.Notes);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (row.GetDecimal("HoursPaid") != 0)
                errors.Add(ValidationCodes.CannotDeleteProcessedTimesheet, nameof(ITimesheetEntry.Hours), "The entry has been paid.");
        }
    }

    internal sealed class EmployeePaymentTemplateService : ISAPIEmployeePaymentTemplateService
    {
        private readonly CompanyFile _companyFile;

        public EmployeePaymentTemplateService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        private CompanyFileStore Store => _companyFile.Store;

        public IEnumerable<IEmployeePaymentTemplate> GetEmployeePaymentTemplatesByTimesheetIds(IDataSession dataSession, IEnumerable<int> timesheetEntryIds)
            => TemplatesAllocating("TimesheetEntryId", timesheetEntryIds);

        public IEnumerable<IEmployeePaymentTemplate> GetEmployeePaymentTemplatesByActivitySlipIds(IDataSession dataSession, IEnumerable<int> activitySlipIds)
            => TemplatesAllocating("ActivitySlipId", activitySlipIds);

        public bool UpdateItem(IDataSession dataSession, IEmployeePaymentTemplate template, bool validate)
        {
            lock (Store.SyncRoot)
            {
                var kept = new HashSet<int>(template.TimeAllocationData.OfType<TimeAllocationObject>().Select(a => a.Id));
                foreach (var dropped in Rows.Where(Store, "TimeAllocation", "EmployeePaymentTemplateId", template.Id).Where(r => !kept.Contains(r.GetInt("RecordId").Value)).ToList())
                    Store.Delete("TimeAllocation", dropped);
                Rows.ById(Store, "EmployeePaymentTemplate", template.Id)?.Set("ChangeCtr", ChangeCounters.Next());
                Store.Save();
                return true;
            }
        }

        private IEnumerable<IEmployeePaymentTemplate> TemplatesAllocating(string field, IEnumerable<int> ids)
        {
            var wanted = new HashSet<int>(ids);
            lock (Store.SyncRoot)
                return Store.Rows("TimeAllocation").Where(a => a.GetInt(field) is int id && wanted.Contains(id))
                    .Select(a => a.GetInt("EmployeePaymentTemplateId").Value).Distinct()
                    .Select(Load).ToList();
        }

        private IEmployeePaymentTemplate Load(int templateId)
        {
            var template = new EmployeePaymentTemplateObject { Id = templateId, ChangeCtr = Rows.ById(Store, "EmployeePaymentTemplate", templateId)?.GetBytes("ChangeCtr") };
            foreach (var row in Rows.Where(Store, "TimeAllocation", "EmployeePaymentTemplateId", templateId))
                template.TimeAllocationData.Add(new TimeAllocationObject { Id = row.GetInt("RecordId").Value, TimeSheetId = row.GetInt("TimesheetEntryId"), ActivitySlipId = row.GetInt("ActivitySlipId") });
            return template;
        }
    }

    internal sealed class CheckPayrollLoadedContainerService : ICheckPayrollLoadedContainerService
    {
        private readonly CompanyFile _companyFile;

        public CheckPayrollLoadedContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public PayrollSetupStatus CheckPayrollLoaded()
        {
            var store = _companyFile.Store;
            lock (store.SyncRoot)
            {
                var status = PayrollSetupStatus.Setup;
                if (!store.Rows("TaxTable").Any())
                    status |= PayrollSetupStatus.PayrollTaxTableNotLoaded;
                if (store.Rows("PayrollInformation").FirstOrDefault()?.GetInt("CurrentPayrollYear") == null)
                    status |= PayrollSetupStatus.StatutoryInformationNotSetup;
                return status;
            }
        }
    }
}
