/*
 * Builds the read-only balance sheet summary repository by wiring its query helper to a
 * query-parameter extractor and a validation manager. The manager holds five validators covering
 * the required parameters, the as-of date, year-end adjust, reporting basis and the conversion
 * date.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BalanceSheetSummaryRepository : ReadableRepositoryEx<BalanceSheetSummary>
    {
        /// <summary>
        /// Each validator that reads parameters gets its own QueryParameterExtractor instance
        /// rather than sharing the helper's.
        /// </summary>
        public BalanceSheetSummaryRepository(IApiRequestLogWriter requestLogWriter)
            : base(new BalanceSheetSummaryRepositoryQueryHelperEx(requestLogWriter, new QueryParameterExtractor(), 
                new QueryParameterValidationManager(new List<IQueryParameterValidator>(){ new BalanceSheetRequiredQueryParameterValidator(), new AsOfDateQueryParameterValidator(new QueryParameterExtractor()), new YearEndAdjustValidator(new QueryParameterExtractor()), new ReportingBasisOrDefaultValidator(new QueryParameterExtractor()), new DateBeforeConversionValidator(new QueryParameterExtractor())}
                )
                ), requestLogWriter)
        {

        }
    }
}
