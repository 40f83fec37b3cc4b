/*
 * Builds timesheet queries for a company file over a date range, optionally narrowed to one
 * employee by UID or record ID. Every public lookup funnels into a five-argument GetAll that takes
 * an extra filter predicate, so the overloads differ only in that predicate. The static
 * constructor maps the OData path Employee.UID to the card UID field under the employee alias.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http.OData;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class TimesheetRepositoryQueryHelper : ODataQueryHelper<Timesheet>, ITimesheetRepositoryQueryHelper
    {
        static TimesheetRepositoryQueryHelper()
        {
            // Runs once per type, so the shared PropertyMapCache entry exists before any instance
            // handles an Employee.UID filter.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Employee.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasEmployee), false, false);
        }

        public TimesheetRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
        {
            _requestLogWriter = requestLogWriter;
        }

        private readonly IApiRequestLogWriter _requestLogWriter;

        /// <summary>
        /// Joined entities are addressed by these alias strings, so a predicate such as those in
        /// Get must use the matching alias, here AliasEmployee.
        /// </summary>
        private const string AliasJob = "TJob";
        private const string AliasCustomer = "TCustomer";
        private const string AliasEmployee = "TEmployee";
        private const string AliasPayrollCategory = "TPayrollCategory";
        private const string AliasTimesheetEntry = "TTimesheetEntry";
        private const string AliasActivitySlip = "TActivitySlip";
        private const string AliasActivity = "TAliasActivity";

        public IQueryable<Timesheet> GetAll(ApiCompanyFile apiCompanyFile, DateTime startDate, DateTime endDate,
            ODataQueryOptions oDataQueryOptions = default)
        {
            // A null filter adds no employee restriction.
            return GetAll(apiCompanyFile, startDate, endDate, null, oDataQueryOptions);
        }

        public Timesheet Get(ApiCompanyFile apiCompanyFile, string employeeId, DateTime startDate, DateTime endDate)
        {
            // new Guid throws FormatException for a malformed employeeId; SingleOrDefault gives
            // default on no match and throws on several.
            return GetAll(apiCompanyFile, startDate, endDate, CardFields.Uid.SetObjectAlias(AliasEmployee) == new Guid(employeeId)).SingleOrDefault();
        }

        public Timesheet Get(ApiCompanyFile apiCompanyFile, int employeeId, DateTime startDate, DateTime endDate)
        {
            // Matches the card's integer RecordId instead of its UID.
            return GetAll(apiCompanyFile, startDate, endDate, CardFields.RecordId.SetObjectAlias(AliasEmployee) == employeeId).SingleOrDefault();
        }

        public DateTime GetCurrentTimesheetDate()
        {
            return DateTime.UtcNow;
        }
    }
}
