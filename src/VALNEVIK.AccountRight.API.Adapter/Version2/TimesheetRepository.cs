/*
 * Serves timesheet reads and updates for a company file. Both read paths first work out a date
 * window, then pass it to the query helper. The window comes from the StartDate and EndDate query
 * parameters of the request URI. Without them, it is the week holding the helper's current
 * timesheet date, aligned to the company's preferred week start. Updates go straight to the
 * command helper without touching the date logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class TimesheetRepository : OperationRepository<Timesheet, Timesheet>
    {
        private readonly ITimesheetRepositoryQueryHelper _operationHelper;
        private readonly ITimesheetRepositoryCommandHelper _commandHelper;

        public TimesheetRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, ITimesheetRepositoryQueryHelper operationHelper, ITimesheetRepositoryCommandHelper commandHelper)
            : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
            this._commandHelper = commandHelper;
        }

        protected override Timesheet GetOperation(ApiCompanyFile companyFile, string id, string originalRequestUri)
        {
            GetDateRange(companyFile, originalRequestUri, out DateTime startDate, out DateTime endDate);
            Timesheet timesheet = this._operationHelper.Get(companyFile, id, startDate, endDate);
            return timesheet;
        }

        public override IQueryable<Timesheet> GetRangeOperation(ApiCompanyFile companyFile, string originalRequestUri, ODataQueryOptions oDataQueryOptions)
        {
            GetDateRange(companyFile, originalRequestUri, out DateTime startDate, out DateTime endDate);
            IQueryable<Timesheet> list = this._operationHelper.GetAll(companyFile, startDate, endDate, oDataQueryOptions);
            return list;
        }

        /// <summary>
        /// Outcomes by which parameters parse. With both, they are used as given, with no check
        /// that the end falls after the start. With only one, the other is set six days away,
        /// giving a seven-day inclusive window. With neither, the current timesheet week is used.
        /// For example, a Wednesday StartDate with no EndDate ends on the following Tuesday.
        /// </summary>
        internal void GetDateRange(ApiCompanyFile apiCompanyFile, string originalRequestUri, out DateTime startDate, out DateTime endDate)
        {

            // These defaults only give the out parameters a value on every path; every branch
            // below overwrites whichever of them ends up used.
            DateTime d = DateTime.UtcNow;
            endDate = d.Date;
            startDate = d.Date;
            bool dateFromUrlParsedOk = false;
            bool dateToUrlParsedOk = false;
            if (!string.IsNullOrWhiteSpace(originalRequestUri))
            {
                // The Uri constructor throws for a relative or malformed string, so the request
                // URI must be absolute.
                var uri = new Uri(originalRequestUri);
                var queryParams = HttpUtility.ParseQueryString(uri.Query);
                // TryParse uses the current culture and sets the out value to DateTime.MinValue
                // when the parameter is absent or unreadable. A parsed time of day is kept here;
                // the query helper trims it with .Date.
                dateFromUrlParsedOk = DateTime.TryParse(queryParams.Get("StartDate"), out startDate);
                dateToUrlParsedOk = DateTime.TryParse(queryParams.Get("EndDate"), out endDate);
            }

            if (!dateFromUrlParsedOk && !dateToUrlParsedOk)
            {
                // Without preferences the current timesheet date itself becomes the first day,
                // unaligned.
                startDate = this._operationHelper.GetCurrentTimesheetDate();
                var preferences = this._operationHelper.GetCompanyPreferences(apiCompanyFile);
                if (preferences != null)
                {
                    // For example, a Thursday with weeks starting on Monday moves back three days
                    // to Monday.
                    startDate = StartOfWeek(startDate, preferences.UseTimesheetsWeekStarts);
                }

                endDate = startDate.AddDays(6);
            }
            else if (dateFromUrlParsedOk && !dateToUrlParsedOk)
            {
                endDate = startDate.AddDays(6);
            }
            else if (!dateFromUrlParsedOk && dateToUrlParsedOk)
            {
                startDate = endDate.AddDays(-6);
            }
        }
        
        /// <summary>
        /// Returns the first day of the week that the specified
        /// date is in. 
        /// </summary>
        public static DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // DayOfWeek runs from Sunday (0) to Saturday (6), so diff is how many days dt lies
            // after the week start, possibly negative before wrapping.
            int diff = dt.DayOfWeek - startOfWeek;

            // Wrapping keeps the step backwards: Tuesday (2) with a Wednesday (3) start gives -1,
            // then 6, landing on the previous Wednesday. A date already on the start day gives 0
            // and stays put.
            if (diff < 0)
            {
                diff += 7;
            }

            // .Date drops any time of day, so the result is always midnight.
            return dt.AddDays(-1 * diff).Date;
        }

        public override Timesheet UpdateOperation(ApiCompanyFile companyFile, Timesheet request, OperationContext operationContext)
        {
            return this._commandHelper.Update(companyFile, request, operationContext);
        }
    }
}
