/*
 * Replaces one employee's timesheet for a date range in the company file, using an API Timesheet
 * request. Update normalises the request, builds lookup maps from the UIDs and DisplayIDs it
 * references, and validates. Inside one transaction it then runs ProcessTimesheets for lines
 * without an Activity and ProcessActivitySlips for lines with one, and afterwards re-reads the
 * saved timesheet through the query helper. Each processing step fetches the employee's unpaid
 * engine records in the range, removes their references from employee payment templates, deletes
 * them, and inserts records built from the request lines. TranslateHuxleyValidation maps engine
 * validation codes raised along the way to API results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.PayrollAU.Entities;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Services.API.TimeBilling;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.TimeBilling.Services;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.General;
using CombProj = System.Tuple<VALNEVIK.AccountRight.API.Version2.Contracts.TimesheetLine,VALNEVIK.AccountRight.API.Version2.Contracts.TimesheetEntry>;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Command side of the timesheet repository. Update is the working entry point, and the generic
    /// ExecuteInternal path is rejected.
    /// </summary>
    internal class TimesheetRepositoryCommandHelper : OperationHelper<Timesheet, Timesheet>,
        ITimesheetRepositoryCommandHelper
    {
        private readonly IApiRequestLogWriter _requestLogWriter;
        /// <summary>
        /// Supplies the company preferences used by Validate and the final read that produces
        /// Update's return value.
        /// </summary>
        private readonly ITimesheetRepositoryQueryHelper _queryHelper;
        /// <summary>
        /// Creates the data context in Update and runs the write phase in a transaction scope.
        /// </summary>
        private readonly ICommandContext _commandContext;

        public TimesheetRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter,
            ITimesheetRepositoryQueryHelper queryHelper, ICommandContext commandContext)
        {
            _commandContext = commandContext;
            _requestLogWriter = requestLogWriter;
            _queryHelper = queryHelper;
        }

        /// <summary>
        /// Validation finishes before any write. If any result comes back, a ValidationException is
        /// thrown and nothing is changed. Otherwise the deletes and inserts for both record kinds
        /// are submitted together in one transaction, and the stored state is returned instead of
        /// the request.
        /// </summary>
        public Timesheet Update(ApiCompanyFile cf, Timesheet request, OperationContext operationContext)
        {
            // Materialising Lines as an array means the ForEach below edits the same line objects
            // that every later query enumerates. With a lazy sequence, those Entries edits could
            // be lost on the next enumeration.
            request.Lines = (request.Lines ?? Enumerable.Empty<TimesheetLine>()).ToArray();
            // A null Entries becomes empty so the SelectMany calls in validation and processing
            // don't fail on lines that have no entries.
            request.Lines.ForEach(t => t.Entries = t.Entries ?? Enumerable.Empty<TimesheetEntry>());

            var dataContext = new TimesheetDataContext(cf, _commandContext, request);

            var payrollCategoriesMap = dataContext.GetPayrollCategoriesMap(
                request.Lines.Select(t => t.PayrollCategory.UID).Distinct().ToArray());

            // Customers are resolved two ways. A link with a non-empty UID goes into this UID map,
            // and a link whose UID is Guid.Empty goes into the DisplayID map below. GetCustomerId
            // later applies the same split.
            var customerMap = dataContext.GetCustomerUidMap(request.Lines
                .Where(t => t.Customer != null)
                .Where(t => t.Customer.UID != Guid.Empty)
                .Select(t => t.Customer.UID)
                .Distinct()
                .ToArray());

            var customerMap2 = dataContext.GetCustomerDisplayIdMap(request.Lines
                .Where(t => t.Customer != null)
                .Where(t => t.Customer.UID == Guid.Empty)
                .Select(t => t.Customer.DisplayID)
                .Distinct()
                .ToArray());

            // Distinct keeps each job, activity or category key to one lookup even when many lines
            // repeat it.
            var jobsMap = dataContext.GetJobsMap(
                request.Lines.Where(t => t.Job != null).Select(t => t.Job.UID)
                    .Distinct()
                    .ToArray());

            var activitiesMap = dataContext.GetActivitiesMap(
                request.Lines.Where(t => t.Activity != null).Select(t => t.Activity.UID)
                    .Distinct()
                    .ToArray());

            var validationResults = Validate(dataContext, request, payrollCategoriesMap, jobsMap, customerMap,
                customerMap2, activitiesMap, cf);

            // Every validation result, warnings included, stops the update at this point.
            if (validationResults.Any()) throw new ValidationException(validationResults);

            // GetValueOrDefault turns a missing employee id into 0.
            var selectedEmployeeId = dataContext.GetEmployeeId().GetValueOrDefault();

            // Indexes unprocessed entries that carry a UID, pairing each with its line.
            // ToDictionary throws ArgumentException if two such entries share a UID.
            var flatRequestMap = request.Lines.SelectMany(l => l.Entries.Where(t => t.UID != Guid.Empty && !t.Processed), (l, e) => new CombProj(l, e))
                .ToDictionary(k => k.Item2.UID, v => v);


            // Both steps share one data session. Timesheet entries are handled before activity
            // slips.
            _commandContext.RunAndSubmitChangesInTransactionScope(cf,
                ds =>
                {
                    var results1 = ProcessTimesheets(request, cf, ds, selectedEmployeeId, flatRequestMap, customerMap,
                        customerMap2, payrollCategoriesMap, jobsMap, operationContext);

                    var results2 = ProcessActivitySlips(request, cf, ds, selectedEmployeeId, flatRequestMap, customerMap, customerMap2,
                        payrollCategoriesMap, jobsMap, activitiesMap, operationContext);

                    // Results from both steps are handled together, with WarningsAsErrors deciding
                    // how they are treated.
                    results1.Concat(results2).ProcessResults(operationContext.WarningsAsErrors);
                });

            // Reads back with the resolved employee id and the request's own start and end dates.
            return _queryHelper.Get(cf, selectedEmployeeId, request.StartDate, request.EndDate);
        }

        /// <summary>
        /// Handles request lines that have an Activity. It returns the validation results collected
        /// from inserting the slips so Update can process them.
        /// </summary>
        private IEnumerable<IValidationResult> ProcessActivitySlips(Timesheet request, ApiCompanyFile cf,
            IDataSession dataSession, int selectedEmployeeId,
            Dictionary<Guid, Tuple<TimesheetLine, TimesheetEntry>> flatRequestMap,
            IDictionary<Guid, ILookup> customerUidMap, IDictionary<string, ILookup> customerDisplayIdMap,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, IDictionary<Guid, ILookup> jobCategoriesMap,
            IDictionary<Guid, ILookup> activitiesMap, OperationContext operationContext)
        {
            // Only the employee's slips in the day-truncated range that have an hourly salary
            // payroll category and a PaidToEmployeeAmount of 0 are fetched. Paid slips are never
            // touched.
            var activitySlipService = cf.CreateService<ISAPIActivitySlipService>();
   
            //Use non processed items and timesheet activities without items
            var huxleyActivitySlips = DoHuxleyCall(() =>
                activitySlipService.GetItemsByDateRange(dataSession, selectedEmployeeId, request.StartDate.Date, request.EndDate.Date)
                    .Where(t => t.HourlySalaryPayrollCategoryId.HasValue)
                    .Cast<ISAPIActivitySlip>()
                    .Where(a => a.PaidToEmployeeAmount == 0)
                    .ToList());

            // Payment templates can refer to these slips through TimeAllocationData, so those
            // references are cleared before the slips are deleted.
            var employeePaymentTemplateService = cf.CreateService<ISAPIEmployeePaymentTemplateService>();
            var huxleyActivitySlipsToDeleteIds = huxleyActivitySlips.Select(td => td.Id).ToArray();
            // Skips the template query when no unpaid slips were found in the range.
            if (huxleyActivitySlipsToDeleteIds.Any())
            {
                var employeePaymentTemplates =
                    employeePaymentTemplateService
                        .GetEmployeePaymentTemplatesByActivitySlipIds(dataSession, huxleyActivitySlipsToDeleteIds);

                RemoveEmployeePaymentTemplateActivitySlipReferences(dataSession, employeePaymentTemplates, huxleyActivitySlipsToDeleteIds, employeePaymentTemplateService);
            }
            
            //delete all huxley from request
            huxleyActivitySlips.ForEach(t =>
                DoHuxleyCall(
                    () => activitySlipService.DeleteItem(dataSession, t.Id))
            );

            //use remaining items in request to generate new hoxley or update existing
            var huxleyActivitySlipsToKeep = huxleyActivitySlips.Where(t=>!huxleyActivitySlipsToDeleteIds.Contains(t.Id)).ToList();

            // Left join of each entry on an Activity line to a fetched slip by UID. The entry UID
            // is cast to Guid? to match the slip's type. An entry with no match gets a new item
            // from GetNewItem.
            var activitySlipproject = (from fr in request.Lines
                        .Where(t => t.Activity != null)
                        .SelectMany(l => l.Entries, (l, e) => new { Line = l, Entry = e })
                    join evl in huxleyActivitySlipsToKeep on (Guid?) fr.Entry.UID equals evl.UID into lj
                    from subEvl in lj.DefaultIfEmpty()
                    select new
                    {
                        // Line and Entry are carried along so the loop below can copy line-level
                        // fields (customer, activity, job, notes) and entry-level fields (date,
                        // hours) onto the slip.
                        fr.Line,
                        fr.Entry,
                        ActivitySlip = subEvl ?? DoHuxleyCall(() => (ISAPIActivitySlip) activitySlipService.GetNewItem())
                    })
                .ToArray();

            var activityService = cf.CreateService<ISAPIActivityService>();

            var globalValidationResults = new List<IValidationResult>();

            // Every slip is filled from its line and entry, then passed to Insert. Only slips that
            // are still new are actually inserted.
            activitySlipproject.ForEach(t =>
            {
                var actSlip = t.ActivitySlip;
                // GetCustomerId picks the UID map or the DisplayID map for the line's customer
                // link.
                actSlip.CustomerId = t.Line.Customer.Maybe(a => GetCustomerId(a, customerUidMap, customerDisplayIdMap));
                // .Date drops the time part, so an entry at 14:30 on a day is stored as that day
                // at midnight.
                actSlip.Date = t.Entry.Date.Date;
                actSlip.ProviderCardId = selectedEmployeeId;
                // Lines that reach this point were filtered to a non-null Activity, so indexing by
                // its UID has a key to use.
                var activityId = activitiesMap[t.Line.Activity.UID].Id;
                actSlip.ActivityId =  activityId;

                // Only a new slip takes the default rate for the activity, employee and customer.
                // Rate is not reset on a slip that already exists.
                if (actSlip.IsNew)
                {
                    actSlip.Rate = DoHuxleyCall(()=> activityService.GetDefaultRate(dataSession, activityId, selectedEmployeeId, actSlip.CustomerId));
                }
                actSlip.HourlySalaryPayrollCategoryId = payrollCategoriesMap[t.Line.PayrollCategory.UID].Id;
                // Entry Hours become the slip's UnitCount.
                actSlip.UnitCount = t.Entry.Hours;
                actSlip.JobId = t.Line.Job.Maybe(a => jobCategoriesMap[a.UID].Id);
                actSlip.Notes = t.Line.Notes;

                var localResults = Insert<IActivitySlip>(operationContext, actSlip, activitySlipService, dataSession);
                globalValidationResults.AddRange(localResults);
            });
            return globalValidationResults;
        }

        /// <summary>
        /// Returns null for a null link. A non-empty UID is looked up in the UID map. An empty UID,
        /// or a UID entry that is null, falls back to the DisplayID map.
        /// </summary>
        private int? GetCustomerId(CustomerLink link, IDictionary<Guid, ILookup> customerUidMap, IDictionary<string, ILookup> customerDisplayIdMap)
        {
            if(link == null) return null;
            var customer = link.UID != Guid.Empty ? customerUidMap[link.UID] : null;
            if (customer == null) customer = customerDisplayIdMap[link.DisplayID];
            return customer.Id;
        }

        /// <summary>
        /// Inserts only an aggregate whose IsNew is set. Any other aggregate is left as is, and an
        /// empty sequence is returned.
        /// </summary>
        private IEnumerable<IValidationResult> Insert<T>(OperationContext operationContext, T aggregate, ISAPIBusinessObjectService<T> service, IDataSession lDataSession)
            where T : class, IAggregateRoot
        {
            var validationResults = Enumerable.Empty<IValidationResult>();

            if (aggregate.IsNew)
            {
                // With WarningsAsErrors, the overload with an out parameter is called so the
                // engine's validation results are handed back to the caller. Without it, nothing
                // is collected and the result stays empty.
                if (operationContext.WarningsAsErrors)
                {
                    DoHuxleyCall(() => service.InsertItem(lDataSession, aggregate, true, out validationResults));
                }
                else
                {
                    DoHuxleyCall(() => service.InsertItem(lDataSession, aggregate, true));
                }
            }

            return validationResults;
        }

        /// <summary>
        /// For each template, removes every TimeAllocationData row that points at one of the slips
        /// about to be deleted. It saves the template only when at least one row was removed.
        /// </summary>
        private void RemoveEmployeePaymentTemplateActivitySlipReferences(IDataSession dataSession, IEnumerable<IEmployeePaymentTemplate> employeePaymentTemplates, IEnumerable<int> huxleyActivitySlipsToDeleteIds, ISAPIEmployeePaymentTemplateService employeePaymentTemplateService)
        {
            foreach (var employeePaymentTemplate in employeePaymentTemplates)
            {
                // ToList copies the matches first, so the rows can be removed from
                // TimeAllocationData without changing the collection being enumerated.
                var eptsToBeRemoved = employeePaymentTemplate.TimeAllocationData
                    .Where(t => t.ActivitySlipId.HasValue && huxleyActivitySlipsToDeleteIds.Contains(t.ActivitySlipId.Value))
                    .ToList();
                if (eptsToBeRemoved.Any())
                {
                    foreach (var ept in eptsToBeRemoved)
                    {
                        employeePaymentTemplate.TimeAllocationData.Remove(ept);
                    }
                    
                    // Local copy captured by the update lambda so the call refers to this
                    // iteration's template.
                    var lEmployeePaymentTemplate = employeePaymentTemplate;
                    DoHuxleyCall(
                        () => employeePaymentTemplateService.UpdateItem(dataSession, lEmployeePaymentTemplate, false));
                }
            }
        }

        /// <summary>
        /// Handles request lines that have no Activity, in the same way ProcessActivitySlips
        /// handles lines with one, so each line is written as exactly one kind of record. It
        /// returns the validation results from the inserts.
        /// </summary>
        private List<IValidationResult> ProcessTimesheets(Timesheet request, ApiCompanyFile cf, IDataSession dataSession, 
            int selectedEmployeeId, Dictionary<Guid, Tuple<TimesheetLine, TimesheetEntry>> flatRequestMap,
            IDictionary<Guid, ILookup> customerUidMap, IDictionary<string, ILookup> customerDisplayIdMap,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, IDictionary<Guid, ILookup> jobCategoriesMap, OperationContext operationContext)
        {
            var timesheetService = cf.CreateService<ISAPITimesheetEntryService>();
            // Only entries with HoursPaid equal to 0 are fetched for the employee and
            // day-truncated range. Paid entries are never deleted or reused.
            var huxleyTimesheetEntries = DoHuxleyCall(() =>
                timesheetService.GetItemsByDateRange(dataSession, selectedEmployeeId, request.StartDate.Date, request.EndDate.Date)
                    .Cast<ISAPITimesheetEntry>()
                    .Where(x => x.HoursPaid == 0).ToList());

            var huxleyTimesheetEntryToDeleteIds = huxleyTimesheetEntries.Select(td => td.Id).ToArray();

            // Template references to these entries, keyed by TimeSheetId, must be removed before
            // DeleteItem runs. The query is skipped when the list is empty.
            if (huxleyTimesheetEntryToDeleteIds.Any())
            {
                var setService = cf.CreateService<ISAPIEmployeePaymentTemplateService>();
                var employeePaymentTemplates =
                    setService
                        .GetEmployeePaymentTemplatesByTimesheetIds(dataSession, huxleyTimesheetEntryToDeleteIds);

                // The templates are materialised as an array before the removal loop walks and
                // updates them.
                RemoveEmployeePaymentTemplateTimesheetReferences(dataSession, employeePaymentTemplates.ToArray(), huxleyTimesheetEntryToDeleteIds, setService);
            }

            huxleyTimesheetEntries.ForEach(t =>
                DoHuxleyCall(() => timesheetService.DeleteItem(dataSession, t.Id))
            );

            var huxleyTimesheetEntriesToKeep = huxleyTimesheetEntries.Where(t=>!huxleyTimesheetEntryToDeleteIds.Contains(t.Id)).ToList();

            //simple geoup join and use existing huxley, if found
            var project = (from fr in request.Lines
                        .Where(t => t.Activity == null)
                        .SelectMany(l => l.Entries, (l, e) => new { Line = l, Entry = e })
                    join evl in huxleyTimesheetEntriesToKeep on (Guid?) fr.Entry.UID equals evl.UID into lj
                    from subEvl in lj.DefaultIfEmpty()
                    select new
                    {
                        // Each entry of a line without an Activity is paired with a fetched entry
                        // of the same UID, or with a new item from GetNewItem when none matches.
                        fr.Line,
                        fr.Entry,
                        TimesheetEntry = subEvl ?? (ISAPITimesheetEntry) DoHuxleyCall(() => timesheetService.GetNewItem())
                    })
                .ToArray(); 

            var globalValidationResults = new List<IValidationResult>();

            project.ForEach(t =>
            {
                var ts = t.TimesheetEntry;
                // Customer, job and payroll category are resolved through the maps built in
                // Update. Date is truncated to midnight and Hours is copied unchanged.
                ts.CustomerId = t.Line.Customer.Maybe(a=>GetCustomerId(a, customerUidMap, customerDisplayIdMap));
                ts.Date = t.Entry.Date.Date;
                ts.EmployeeId = selectedEmployeeId;
                ts.HourlyWagesPayrollCategoryId = payrollCategoriesMap[t.Line.PayrollCategory.UID].Id;
                ts.Hours = t.Entry.Hours;
                ts.JobId = t.Line.Job.Maybe(a=> jobCategoriesMap[a.UID].Id);
                ts.Notes = t.Line.Notes;

                var localResults = Insert<ITimesheetEntry>(operationContext, ts, timesheetService, dataSession);
                globalValidationResults.AddRange(localResults);
            });
            return globalValidationResults;
        }

        /// <summary>
        /// Same removal as the activity slip version, but it matches TimeAllocationData rows by
        /// TimeSheetId. It updates a template only when a row was removed.
        /// </summary>
        private void RemoveEmployeePaymentTemplateTimesheetReferences(IDataSession dataSession, IEmployeePaymentTemplate[] employeePaymentTemplates, IEnumerable<int> huxleyTImesheetEntryToDeleteIds, ISAPIEmployeePaymentTemplateService employeePaymentTemplateService)
        {
            foreach (var employeePaymentTemplate in employeePaymentTemplates)
            {
                // Materialised before removal so the collection is not changed while it is being
                // enumerated.
                var eptsToBeRemoved = employeePaymentTemplate.TimeAllocationData
                    .Where(t => t.TimeSheetId.HasValue && huxleyTImesheetEntryToDeleteIds.Contains(t.TimeSheetId.Value))
                    .ToList();
                if (eptsToBeRemoved.Any())
                {
                    foreach (var ept in eptsToBeRemoved)
                    {
                        employeePaymentTemplate.TimeAllocationData.Remove(ept);
                    }
                    var lEmployeePaymentTemplate = employeePaymentTemplate;
                    DoHuxleyCall(() => employeePaymentTemplateService.UpdateItem(dataSession, lEmployeePaymentTemplate, false));
                }
            }
        }

        /// <summary>
        /// Maps engine validation codes to API error codes, attaching a JSON path into the request
        /// and a message. For example, PayrollCategoryNotAllocatedToEmployeeCard becomes
        /// TimesheetCategoryJobNotListed on a line's PayrollCategory.UID. Severity is translated
        /// the same way for every code, and codes not listed here go to the base translator.
        /// </summary>
        protected internal override ValidationResult TranslateHuxleyValidation(IValidationResult result)
        {
            var translatedSeverity = GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity);

            switch (result.Code)
            {
                case ValidationCodes.CustomerMustBeSpecified:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.ActivityCustomerMustBeSpecified,
                        JSonPath.PathFor<TimesheetLine, Guid>(c => c.Customer.UID), translatedSeverity,
                        "Customer is required when Activity is specified");
                case ValidationCodes.PayrollCategoryNotAllocatedToEmployeeCard:
                case ValidationCodes.InvalidPayrollCategoryForReferenceType:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.TimesheetCategoryJobNotListed,
                        JSonPath.PathFor<TimesheetLine, Guid>(c => c.PayrollCategory.UID), translatedSeverity,
                        "Only PayrollCategories assigned to the employee can be used on Timesheet");
                case ValidationCodes.TimesheetsCanOnlyHaveHourlyPayrollCategories:
                case ValidationCodes.ActivitySlipsCanOnlyHaveHourlyPayrollCategories:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.TimesheetCannotHaveNonHourlyPayrollCategory,
                        JSonPath.PathFor<TimesheetLine, Guid>(c => c.PayrollCategory.UID), translatedSeverity,
                        "PayrollCategory used on timesheet should be of 'WageType: Hourly'");
                // All four processed-state codes produce one UpdateNotAllowed result on the Lines
                // path.
                case ValidationCodes.TimesheetIsProcessed:
                case ValidationCodes.StatusIsProcessed:
                case ValidationCodes.CannotModifiedProcessedTimesheet:
                case ValidationCodes.CannotDeleteProcessedTimesheet:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.UpdateNotAllowed,
                        JSonPath.PathFor<Timesheet, IEnumerable<TimesheetLine>>(c => c.Lines), translatedSeverity,
                        "Cannot update or delete a processed timesheet");
                case ValidationCodes.TimesheetMustBelongToEmployee:
                case ValidationCodes.ProcessedTimesheetCannotBeChanged:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.UpdateNotAllowed,
                        JSonPath.PathFor<Timesheet, IEnumerable<TimesheetLine>>(c => c.Lines), translatedSeverity,
                        "Change of processed timesheet");
                // Ownership mismatches on entries or slips are reported against the request's
                // Employee link.
                case ValidationCodes.RowDoesNotBelongToEmployeeEntry:
                case ValidationCodes.ActivitySlipDoesNotBelongToEmployee:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.TimesheetEntryNotFound,
                        JSonPath.PathFor<Timesheet, EmployeeLink>(c => c.Employee),
                        translatedSeverity, "Timesheet entry does not belong to the Employee");
                case ValidationCodes.OnlyHourlyActivitiesAllowed:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.TimesheetActivityIsNotValid,
                        JSonPath.PathFor<TimesheetLine, ActivityLink>(c => c.Activity),
                        translatedSeverity, "Only activity of 'Type: Hourly' can be used");
            }
            return base.TranslateHuxleyValidation(result);
        }

        /// <summary>
        /// Checks run in stages. If either preliminary check fails (timesheets enabled by company
        /// preferences, payroll set up), only those results are returned. Otherwise the date range,
        /// unique entry identifiers and employee existence are checked, followed by checks for each
        /// line.
        /// </summary>
        private ValidationResult[] Validate(TimesheetDataContext context, Timesheet timesheet,
    IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, IDictionary<Guid, ILookup> jobsMap,
    IDictionary<Guid, ILookup> customerMap, IDictionary<string, ILookup> customerMap2, IDictionary<Guid, ILookup> activitiesMap,
    ApiCompanyFile cf)
        {
            var companyPreferencesDto = _queryHelper.GetCompanyPreferences(cf);

            var checkPayrollLoadedService = cf.CreateService<ICheckPayrollLoadedContainerService>();

            var preliminary = TimesheetValidator.ValidateCanUseTimesheets(timesheet, companyPreferencesDto)
                .Concat(PayrollSetupValidator.CheckPayrollSetupStatus(checkPayrollLoadedService.CheckPayrollLoaded()));

            // Returning early keeps the detailed checks from reporting on a company file that
            // cannot take timesheets at all.
            if (preliminary.Any()) return preliminary.ToArray();

            var results = Enumerable.Empty<ValidationResult>()
                .Concat(TimesheetValidator.ValidateDateRange(timesheet))
                .Concat(TimesheetValidator.ValidateEntryHasUniqueIdentifiers(timesheet.Lines, JSonPath.PathFor<Timesheet, IEnumerable<TimesheetLine>>(t => t.Lines)))
                .Concat(ContactValidator.ValidateNonNullCardExists(timesheet.Employee, g => context.GetEmployeeId(), JSonPath.PathFor<Timesheet, Guid>(t => t.Employee.UID)))
                .ToArray();

            // A request with no lines gets only the header-level results.
            if (timesheet.Lines == null || timesheet.Lines.IsEmpty()) return results;

            // SelectMany passes each line's index i, which is built into the paths. For example, i
            // = 2 gives the Lines path followed by "[2].Entries" for hour precision and
            // "[2].PayrollCategory.UID" for the payroll category checks.
            return results.Concat(
                    timesheet.Lines.SelectMany((l, i) =>
                        PendingPaymentValidator.ValidateCanImportTimesheet(
                            l.PayrollCategory.UID,
                            l.Customer.Maybe(q => GetCustomerId(q, customerMap, customerMap2).Value),
                            l.Job.Maybe(q => jobsMap[q.UID].Id),
                            i,
                            GetByUid(payrollCategoriesMap), GetBy(customerMap),
                            GetBy(jobsMap),
                            GetActivityVisibility(activitiesMap))
                        .Concat(TimesheetValidator.ValidateHourPrecision(l.Entries.Select(e => e.Hours),
                            JSonPath.PathFor<Timesheet, IEnumerable<TimesheetLine>>(t => t.Lines) + "[" + i + "].Entries"))
                        .Concat(PayrollCategoryValidator.ValidateHasRequiredData(l.PayrollCategory.UID,
                            GetByUid(payrollCategoriesMap),
                            JSonPath.PathFor<Timesheet, IEnumerable<TimesheetLine>>(t => t.Lines) + "[" + i + "].PayrollCategory.UID"))
                        .Concat(PayrollCategoryValidator.ValidateIsProcessable(l.PayrollCategory.UID,
                            GetByUid(payrollCategoriesMap),
                            JSonPath.PathFor<Timesheet, IEnumerable<TimesheetLine>>(t => t.Lines) + "[" + i + "].PayrollCategory.UID"))
                        .Concat(TimesheetValidator.ValidateActivity(
                            l.Activity.Maybe(q => new Nullable<Guid>(q.UID)),
                            l.PayrollCategory.UID,
                            l.Job.Maybe(q => new Nullable<int>(jobsMap[q.UID].Id)),
                            0,
                            GetActivityVisibility(activitiesMap),
                            GetByUid(payrollCategoriesMap),
                            JSonPath.PathFor<TimesheetLine, Guid>(t => t.Activity.UID))))).ToArray();
        }

        /// <summary>
        /// Returns a resolver so validators can turn a payroll category UID into its id through the
        /// map when needed. GetValueElseDefault is used instead of the indexer, and Maybe takes the
        /// Id from the lookup.
        /// </summary>
        private static Func<Guid, int?> GetByUid(IDictionary<Guid, IPayrollCategoryLookup> dataStore)
        {
            return g => dataStore.GetValueElseDefault(g).Maybe(t => (int?) t.Id);
        }

        /// <summary>
        /// Only an ActivityLookup carries IsVisible. The as cast turns any other lookup into null
        /// before Maybe reads it.
        /// </summary>
        private static Func<T, bool?> GetActivityVisibility<T>(IDictionary<T, ILookup> dataStore)
        {
            return g => (dataStore.GetValueElseDefault(g) as ActivityLookup).Maybe(t => new Nullable<bool>(t.IsVisible));
        }

        /// <summary>
        /// Generic version of GetByUid for ILookup maps, used for the customer and job maps keyed
        /// by id.
        /// </summary>
        private static Func<T, int?> GetBy<T>(IDictionary<T, ILookup> dataStore)
        {
            return g => dataStore.GetValueElseDefault(g).Maybe(t => (int?) t.Id);
        }

        /// <summary>
        /// Throws NotSupportedException, so callers have to use Update.
        /// </summary>
        public override Timesheet ExecuteInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile, Timesheet request)
        {
            throw new NotSupportedException();
        }
    }
}
