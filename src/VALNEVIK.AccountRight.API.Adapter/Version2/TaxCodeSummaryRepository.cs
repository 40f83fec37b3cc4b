/*
 * Read-only repository for GST tax code summaries. Its query helper is built with a validation
 * manager that checks each request against a fixed validator list. The list covers the Australian
 * compliance region, the mandatory parameters, the dates and their range, the reporting basis,
 * year-end adjust and the pre-conversion date. Each validator gets its own
 * QueryParameterExtractor, separate from the one the query helper reads from.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using  VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.Huxley.API.Configuration;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class TaxCodeSummaryRepository : ReadableRepositoryEx<TaxCodeSummary>
    {
        public TaxCodeSummaryRepository(IApiRequestLogWriter requestLogWriter)
            : base(new TaxCodeSummaryRepositoryQueryHelperEx(requestLogWriter, new QueryParameterExtractor(), new QueryParameterValidationManager(new System.Collections.Generic.List<IQueryParameterValidator>
            {
                new CountryRestrictionValidator(ComplianceRegion.Australia),
                new MandatoryQueryParameterValidator(),
                new StartDateQueryParameterValidator(new QueryParameterExtractor()),
                new EndDateQueryParameterValidator(new QueryParameterExtractor()),
                new DateOutOfRangeValidator(new QueryParameterExtractor()),

                new ReportingBasisValidator(new QueryParameterExtractor()),
                new YearEndAdjustValidator(new QueryParameterExtractor()),
                new PreconversionDateValidator(new QueryParameterExtractor()),

            })), requestLogWriter)
        {
        }
    }
}
