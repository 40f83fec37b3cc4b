/*
 * Builds the read-only repository for payroll category summaries by wiring its query helper to a
 * validation manager that holds the query-parameter validators.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using VALNEVIK.Huxley.API.Configuration;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PayrollCategorySummaryRepository : ReadableRepositoryEx<PayrollCategorySummary>
    {
        /// <summary>
        /// The validators reach the manager as one list in this order, headed by a country
        /// validator built for ComplianceRegion.Australia. Each date-related validator gets its own
        /// new QueryParameterExtractor instead of sharing the one given to the helper, so changing
        /// this list does not touch the helper's extractor.
        /// </summary>
        public PayrollCategorySummaryRepository(IApiRequestLogWriter requestLogWriter) : base(
            new PayrollCategorySummaryRepositoryQueryHelperEx(
                requestLogWriter, 
                new QueryParameterExtractor(), 
                new QueryParameterValidationManager(
                    new List<IQueryParameterValidator>
                    {
                        new CountryRestrictionValidator(ComplianceRegion.Australia),
                        new CompanyFileRestrictionValidator(),
                        new StartDateEndDateMandatoryQueryParameterValidator(),
                        new StartDateQueryParameterValidator(new QueryParameterExtractor()),
                        new EndDateQueryParameterValidator(new QueryParameterExtractor()),
                        new DateOutOfRangeValidator(new QueryParameterExtractor()),
                        new DatesInSamePayrollYearValidator(new QueryParameterExtractor()),
                        new DatesInCurrentAndPreviousPayrollYearValidator(new QueryParameterExtractor())
                    })), requestLogWriter)
        {
        }
    }
}
