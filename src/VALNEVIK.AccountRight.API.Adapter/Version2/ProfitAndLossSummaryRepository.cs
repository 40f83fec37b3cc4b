/*
 * Builds the read-only repository for the profit and loss summary. Its query helper receives a
 * parameter extractor and a validation manager, so the From, To, ReportingBasis and YearEndAdjust
 * values are checked before the summary is queried. The checks cover mandatory parameters, start
 * and end dates, a date range check, the reporting basis, year-end adjustment, both dates falling
 * in the same financial year, and a preconversion date.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// This class is a repository for ProfitAndLossSummary.
    /// 
    /// This repository will be used for URI '/profitandlosssummary'.
    /// Its Adapter counterpart will thus be the ProfitAndLossSummaryControl class.
    /// 
    /// Sample valid URIs:
    /// 
    /// GET http://{host}:{port}/accountright/{companyfilecode}/profitandlosssummary?From={From}&To={To}&ReportingBasis={ReportingBasis}&YearEndAdjust={YearEndAdjust}
    /// 
    /// </summary>
    public class ProfitAndLossSummaryRepository : ReadableRepositoryEx<ProfitAndLossSummary>
    {
        /// <summary>
        /// Eight validators are listed, and each one that reads parameters gets its own
        /// QueryParameterExtractor instance rather than sharing the one passed to the query helper.
        /// </summary>
        public ProfitAndLossSummaryRepository(IApiRequestLogWriter requestLogWriter)
            : base(
                new ProfitAndLossSummaryRepositoryQueryHelperEx (
                    requestLogWriter,
                    new QueryParameterExtractor(),
                    new QueryParameterValidationManager(new List<IQueryParameterValidator>()
                    {
                        new MandatoryQueryParameterValidator(),
                        new StartDateQueryParameterValidator(new QueryParameterExtractor()),
                        new EndDateQueryParameterValidator(new QueryParameterExtractor()),
                        new DateOutOfRangeValidator(new QueryParameterExtractor()),
                        new ReportingBasisValidator(new QueryParameterExtractor()),
                        new YearEndAdjustValidator(new QueryParameterExtractor()),
                        new DatesInSameFinancialYearValidator(new QueryParameterExtractor()),
                        new PreconversionDateValidator(new QueryParameterExtractor()),
                    })),
                requestLogWriter)
        {
        }
    }
}
