using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Linq;
using System.Web.Http.OData.Query;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Interface for Timesheet Repository Query Helper.
    /// </summary>
    public interface ITimesheetRepositoryQueryHelper
    {
        /// <summary>
        /// Company Preferences
        /// </summary>
        /// <param name="cf">Company File</param>
        /// <returns>Company Preference dto</returns>
        CompanyPreferencesDto GetCompanyPreferences(ApiCompanyFile cf);

        /// <summary>
        /// Gets Timesheet for employee.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="employeeId">The employee Id.</param>
        /// <param name="originalRequestUri">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns>Timesheet object.</returns>
        Timesheet Get(ApiCompanyFile companyFile, int employeeId, DateTime originalRequestUri, DateTime endDate);

        /// <summary>
        /// Gets Timesheet for employee.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="employeeId">The employee Id.</param>
        /// <param name="originalRequestUri">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns>Timesheet object.</returns>
        Timesheet Get(ApiCompanyFile companyFile, string employeeId, DateTime originalRequestUri, DateTime endDate);

        /// <summary>
        /// Get all timesheets by start date and end date 
        /// </summary>
        /// <param name="apiCompanyFile">apiCompanyFile</param>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <param name="oDataQueryOptions">oDataQueryOptions</param>
        /// <returns></returns>
        IQueryable<Timesheet> GetAll(ApiCompanyFile apiCompanyFile, DateTime startDate, DateTime endDate, ODataQueryOptions oDataQueryOptions = null);

        /// <summary>
        /// Gets current timesheet date
        /// </summary>
        /// <returns></returns>
        DateTime GetCurrentTimesheetDate();
    }
}
