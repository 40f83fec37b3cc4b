/*
 * Reads timesheets from a company file in two stages. First it fetches the employees chosen by the
 * caller's predicate and OData filter. Then, in the same adapter session, it fetches their
 * timesheet entries and hourly-wage activity slips within the date window. Both kinds of row are
 * projected into the one private TimesheetEntryDto, so they can be merged and grouped in memory
 * into one Timesheet per employee. GetCompanyPreferences separately reads the single preferences
 * row, whose week start TimesheetRepository uses to align the default window.
 * BuildODataQueryMapping runs before the employee query is built with its OData joins and filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;

    internal partial class TimesheetRepositoryQueryHelper
    {
        /// <summary>
        /// Single throws unless the preference table has exactly one row, so this never returns
        /// null. The stored week-start number is cast straight to DayOfWeek, where 0 is Sunday.
        /// </summary>
        public CompanyPreferencesDto GetCompanyPreferences(ApiCompanyFile cf)
        {
            // The DTO is built while the adapter is open; only plain values leave the using block.
            using (var adapter = new ApiAdapter(cf))
            {
                var preference = adapter.FetchQuery(new QueryFactory().CompanyPreference).Single();
                return new CompanyPreferencesDto
                {
                    UseTimesheets = preference.UseTimesheets,
                    UseTimesheetsAction = ((PreferencesUseTimesheetsAction)preference.UseTimesheetsAction).TranslateToApi(),
                    UseTimesheetsWeekStarts = (DayOfWeek)preference.UseTimesheetsWeekStarts
                };
            }
        }

        /// <summary>
        /// The timesheets of the employees (those the predicate and the OData filter select) from startDate to endDate: their
        /// timesheet entries and the activity slips they are paid for (with an hourly wage category), one line per payroll
        /// category, job, customer, activity and notes.
        /// </summary>
        private IQueryable<Timesheet> GetAll(ApiCompanyFile apiCompanyFile, DateTime startDate, DateTime endDate, IPredicate employeePredicate, ODataQueryOptions oDataQueryOptions = null)
        {
            // Runs before EmployeesQuery, which appends the OData joins and filter to the employee
            // query.
            BuildODataQueryMapping(oDataQueryOptions);
            List<CardLinkDto> employees;
            List<TimesheetEntryDto> entries;
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                employees = adapter.FetchQuery(EmployeesQuery(employeePredicate));
                // Ids are boxed to object because the In predicate of both entry queries takes an
                // object array.
                var employeeIds = employees.Select(e => (object)e.RecordId).ToArray();
                // With no employees both entry queries are skipped rather than sent with an empty
                // IN list. Otherwise entries and slips are fetched separately, concatenated and
                // materialised with ToList before the adapter is disposed.
                entries = employeeIds.Length == 0
                    ? new List<TimesheetEntryDto>()
                    : adapter.FetchQuery(TimesheetEntriesQuery(startDate.Date, endDate.Date, employeeIds))
                        .Concat(adapter.FetchQuery(ActivitySlipEntriesQuery(startDate.Date, endDate.Date, employeeIds))).ToList();
            }

            // Grouping happens in memory. Every employee yields a Timesheet, with empty Lines when
            // they have no rows in the window. Rows of one employee share a line only when payroll
            // category, job UID, customer UID, activity UID and notes all match. For example,
            // Monday and Tuesday rows with equal links and notes form one line with two entries,
            // while a Wednesday row with other notes starts a second line. First supplies the
            // names, since every row in a group has the same UIDs. Processed is true for any
            // non-zero Paid. The result is a list wrapped by AsQueryable, so later operators run
            // in memory.
            return employees.Select(employee => new Timesheet
            {
                Employee = employee.ConvertToCardLink<EmployeeLink>(),
                StartDate = startDate.Date,
                EndDate = endDate.Date,
                Lines = entries.Where(e => e.EmployeeId == employee.RecordId)
                    .GroupBy(e => new { e.PayrollCategoryUID, Job = e.Job.UID, Customer = e.Customer.UID, Activity = e.Activity.UID, e.Notes })
                    .Select(line => new TimesheetLine
                    {
                        PayrollCategory = Extensions.ConvertToPayrollCategoryLink(line.Key.PayrollCategoryUID, line.First().PayrollCategoryName, line.First().PayrollCategoryType),
                        Job = line.First().Job.ConvertToJobLink(),
                        Customer = line.First().Customer.ConvertToCardLink<CustomerLink>(),
                        Activity = line.Key.Activity == null ? null : line.First().Activity.ConvertToActivityLink(),
                        Notes = line.Key.Notes,
                        Entries = line.OrderBy(e => e.Date).Select(e => new TimesheetEntry { UID = e.UID, Date = e.Date, Hours = e.Hours, Processed = e.Paid != 0 }).ToList()
                    })
                    .ToList()
            }).ToList().AsQueryable();
        }

        /// <summary>
        /// Card rows are aliased as AliasEmployee because the same table is also joined as
        /// AliasCustomer in the entry queries. Only employee-type cards are kept, ordered by record
        /// id, which fixes the order of the resulting timesheets.
        /// </summary>
        private DynamicQuery<CardLinkDto> EmployeesQuery(IPredicate employeePredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.Card.As(AliasEmployee).Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new CardLinkDto
                {
                    RecordId = CardFields.RecordId.SetObjectAlias(AliasEmployee).ToValue<int?>(),
                    UID = CardFields.Uid.SetObjectAlias(AliasEmployee).ToValue<Guid?>(),
                    Name = CardFields.Name.SetObjectAlias(AliasEmployee).ToValue<string>(),
                    Name2 = CardFields.Name2.SetObjectAlias(AliasEmployee).ToValue<string>(),
                    Company = CardFields.CompanyName.SetObjectAlias(AliasEmployee).ToValue<string>(),
                    IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasEmployee).ToValue<bool?>(),
                    DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasEmployee).ToValue<string>()
                })
                .Where(CardFields.CardType.SetObjectAlias(AliasEmployee) == (int)CardType.Employee)
                .OrderBy(CardFields.RecordId.SetObjectAlias(AliasEmployee).Ascending());
            // The caller's predicate is ANDed onto the employee-type condition, so it can only
            // narrow the set.
            query.AndWhere(employeePredicate);
            // The OData-derived filter is added last, after the fixed conditions and the caller's
            // predicate.
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>
        /// The inner join on HourlyWagesPayrollCategoryId drops entries whose payroll category does
        /// not match a category row. The left joins keep entries without a job or customer, and
        /// those links then carry null UIDs. Both date bounds are inclusive. Activity is an empty
        /// DTO, so these rows share a shape with activity slips.
        /// </summary>
        private DynamicQuery<TimesheetEntryDto> TimesheetEntriesQuery(DateTime startDate, DateTime endDate, object[] employeeIds)
        {
            var factory = new QueryFactory();
            return factory.Create()
                .From(factory.TimesheetEntry.As(AliasTimesheetEntry)
                    .InnerJoin(factory.PayrollCategory.As(AliasPayrollCategory)).On(PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory) == TimesheetEntryFields.HourlyWagesPayrollCategoryId.SetObjectAlias(AliasTimesheetEntry))
                    .LeftJoin(factory.Job.As(AliasJob)).On(JobFields.RecordId.SetObjectAlias(AliasJob) == TimesheetEntryFields.JobId.SetObjectAlias(AliasTimesheetEntry))
                    .LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == TimesheetEntryFields.CustomerId.SetObjectAlias(AliasTimesheetEntry)))
                .Select(() => new TimesheetEntryDto
                {
                    EmployeeId = TimesheetEntryFields.EmployeeId.SetObjectAlias(AliasTimesheetEntry).ToValue<int>(),
                    UID = TimesheetEntryFields.Uid.SetObjectAlias(AliasTimesheetEntry).ToValue<Guid>(),
                    Date = TimesheetEntryFields.Date.SetObjectAlias(AliasTimesheetEntry).ToValue<DateTime>(),
                    Hours = TimesheetEntryFields.Hours.SetObjectAlias(AliasTimesheetEntry).ToValue<decimal>(),
                    Paid = TimesheetEntryFields.HoursPaid.SetObjectAlias(AliasTimesheetEntry).ToValue<decimal>(),
                    Notes = TimesheetEntryFields.Notes.SetObjectAlias(AliasTimesheetEntry).ToValue<string>(),
                    PayrollCategoryUID = PayrollCategoryFields.Uid.SetObjectAlias(AliasPayrollCategory).ToValue<Guid?>(),
                    PayrollCategoryName = PayrollCategoryFields.Description.SetObjectAlias(AliasPayrollCategory).ToValue<string>(),
                    PayrollCategoryType = PayrollCategoryFields.Type.SetObjectAlias(AliasPayrollCategory).ToValue<PayrollCategoryType?>(),
                    Job = new JobLinkDto
                    {
                        UID = JobFields.Uid.SetObjectAlias(AliasJob).ToValue<Guid?>(),
                        Number = JobFields.Identifier.SetObjectAlias(AliasJob).ToValue<string>(),
                        Name = JobFields.Name.SetObjectAlias(AliasJob).ToValue<string>()
                    },
                    Customer = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasCustomer).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasCustomer).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasCustomer).ToValue<string>()
                    },
                    Activity = new ActivityLinkDto()
                })
                .Where(TimesheetEntryFields.EmployeeId.SetObjectAlias(AliasTimesheetEntry).In(employeeIds)
                    & TimesheetEntryFields.Date.SetObjectAlias(AliasTimesheetEntry) >= startDate
                    & TimesheetEntryFields.Date.SetObjectAlias(AliasTimesheetEntry) <= endDate);
        }

        /// <summary>
        /// Maps activity slips onto the same DTO: ProviderCardId stands in for the employee,
        /// UnitCount for the hours and PaidToEmployeeAmount for Paid. The inner joins keep only
        /// slips with both an hourly salary payroll category and an activity. The left joins on job
        /// and customer behave as in TimesheetEntriesQuery, and both date bounds are again
        /// inclusive.
        /// </summary>
        private DynamicQuery<TimesheetEntryDto> ActivitySlipEntriesQuery(DateTime startDate, DateTime endDate, object[] employeeIds)
        {
            var factory = new QueryFactory();
            return factory.Create()
                .From(factory.ActivitySlip.As(AliasActivitySlip)
                    .InnerJoin(factory.PayrollCategory.As(AliasPayrollCategory)).On(PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory) == ActivitySlipFields.HourlySalaryPayrollCategoryId.SetObjectAlias(AliasActivitySlip))
                    .InnerJoin(factory.Activity.As(AliasActivity)).On(ActivityFields.RecordId.SetObjectAlias(AliasActivity) == ActivitySlipFields.ActivityId.SetObjectAlias(AliasActivitySlip))
                    .LeftJoin(factory.Job.As(AliasJob)).On(JobFields.RecordId.SetObjectAlias(AliasJob) == ActivitySlipFields.JobId.SetObjectAlias(AliasActivitySlip))
                    .LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == ActivitySlipFields.CustomerId.SetObjectAlias(AliasActivitySlip)))
                .Select(() => new TimesheetEntryDto
                {
                    EmployeeId = ActivitySlipFields.ProviderCardId.SetObjectAlias(AliasActivitySlip).ToValue<int>(),
                    UID = ActivitySlipFields.Uid.SetObjectAlias(AliasActivitySlip).ToValue<Guid>(),
                    Date = ActivitySlipFields.Date.SetObjectAlias(AliasActivitySlip).ToValue<DateTime>(),
                    Hours = ActivitySlipFields.UnitCount.SetObjectAlias(AliasActivitySlip).ToValue<decimal>(),
                    Paid = ActivitySlipFields.PaidToEmployeeAmount.SetObjectAlias(AliasActivitySlip).ToValue<decimal>(),
                    Notes = ActivitySlipFields.Notes.SetObjectAlias(AliasActivitySlip).ToValue<string>(),
                    PayrollCategoryUID = PayrollCategoryFields.Uid.SetObjectAlias(AliasPayrollCategory).ToValue<Guid?>(),
                    PayrollCategoryName = PayrollCategoryFields.Description.SetObjectAlias(AliasPayrollCategory).ToValue<string>(),
                    PayrollCategoryType = PayrollCategoryFields.Type.SetObjectAlias(AliasPayrollCategory).ToValue<PayrollCategoryType?>(),
                    Job = new JobLinkDto
                    {
                        UID = JobFields.Uid.SetObjectAlias(AliasJob).ToValue<Guid?>(),
                        Number = JobFields.Identifier.SetObjectAlias(AliasJob).ToValue<string>(),
                        Name = JobFields.Name.SetObjectAlias(AliasJob).ToValue<string>()
                    },
                    Customer = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasCustomer).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasCustomer).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasCustomer).ToValue<string>()
                    },
                    Activity = new ActivityLinkDto
                    {
                        UID = ActivityFields.Uid.SetObjectAlias(AliasActivity).ToValue<Guid>(),
                        Name = ActivityFields.Name.SetObjectAlias(AliasActivity).ToValue<string>()
                    }
                })
                .Where(ActivitySlipFields.ProviderCardId.SetObjectAlias(AliasActivitySlip).In(employeeIds)
                    & ActivitySlipFields.Date.SetObjectAlias(AliasActivitySlip) >= startDate
                    & ActivitySlipFields.Date.SetObjectAlias(AliasActivitySlip) <= endDate);
        }

        /// <summary>A timesheet entry or an activity slip paid as one, with its links (Activity.UID empty for an entry).</summary>
        private class TimesheetEntryDto
        {
            /// <summary>
            /// Matched against the employee card's RecordId when GetAll splits rows between
            /// timesheets.
            /// </summary>
            public int EmployeeId { get; set; }
            public Guid UID { get; set; }
            public DateTime Date { get; set; }
            /// <summary>
            /// Holds the slip's unit count for activity slips.
            /// </summary>
            public decimal Hours { get; set; }
            /// <summary>
            /// Hours paid for an entry, amount paid to the employee for a slip; GetAll only
            /// compares it with zero.
            /// </summary>
            public decimal Paid { get; set; }
            public string Notes { get; set; }
            /// <summary>
            /// Part of the grouping key that decides which rows share a timesheet line.
            /// </summary>
            public Guid? PayrollCategoryUID { get; set; }
            public string PayrollCategoryName { get; set; }
            public PayrollCategoryType? PayrollCategoryType { get; set; }
            public JobLinkDto Job { get; set; }
            public CardLinkDto Customer { get; set; }
            /// <summary>
            /// Left as an empty DTO for timesheet entries; filled only from activity slips.
            /// </summary>
            public ActivityLinkDto Activity { get; set; }
        }
    }
}
