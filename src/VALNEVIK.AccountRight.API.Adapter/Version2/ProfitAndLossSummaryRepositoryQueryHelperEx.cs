/*
 * Builds a one-item profit and loss summary from query parameters on the original request URI.
 * GetEntities validates the URI and reads the start date, end date, year-end-adjust flag and
 * reporting basis. It then fetches rows from the accounts reports service for the accrual basis,
 * or from the presentation SBE reports service for any other basis. CreateAccountsBreakdowns turns
 * the non-header rows into ordered, rounded account totals, and CreateProfitAndLossSummaries wraps
 * them with the request values.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Accounts;
using VALNEVIK.Huxley.Report.API.Services;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Presentation.API.Reporting;
using VALNEVIK.Huxley.Utilities;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ProfitAndLossSummaryRepositoryQueryHelperEx : QueryHelperEx<ProfitAndLossSummary>
    {
        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private readonly IQueryParameterValidationManager _queryParameterValidationManager;
        
        public ProfitAndLossSummaryRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter, IQueryParameterExtractor queryParameterExtractor, IQueryParameterValidationManager queryParameterValidationManager) : base(requestLogWriter)
        {
            _queryParameterExtractor = queryParameterExtractor;  
            _queryParameterValidationManager = queryParameterValidationManager;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotImplementedException();
        }

        protected override IEnumerable<ProfitAndLossSummary> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // The extractor gets the URI, and the manager validates it, before any parameter is
            // read.
            _queryParameterExtractor.SetUri(ApiRequestContext.OriginalRequestUri);
            _queryParameterValidationManager.Validate(ApiRequestContext.OriginalRequestUri, apiCompanyFile);
            var startDate = _queryParameterExtractor.GetStartDate();
            var yearEndAdjust = _queryParameterExtractor.GetYearEndAdjust();
            var reportingBasis = _queryParameterExtractor.GetReportingBasis();
            var endDate = _queryParameterExtractor.GetEndDate();
            // Year-end adjustment maps to Period13Options.Included, otherwise to
            // Period13Options.None, and the result goes to whichever report service is used.
            var period13Options = yearEndAdjust ? Period13Options.Included : Period13Options.None;
            IEnumerable<IRptProfitAndLossAccrual> accounts;

            // Any basis other than Accrual takes the cash path. Both paths yield rows of the same
            // IRptProfitAndLossAccrual type, so the mapping below is shared.
            if (reportingBasis == ReportingBasis.Accrual)
            {
                // The accrual service returns a result object whose Records hold the rows, while
                // the cash service below returns the rows directly.
                accounts = apiCompanyFile.CreateService<IAccountsReportsService>().GetProfitAndLossAccrual(startDate, endDate, period13Options).Records;
            }
            else
            {
                accounts = apiCompanyFile.CreateService<IPresentationSBEReportsService>().GetProfitAndLossCash(startDate, endDate, period13Options);
            }

            var accountBreakdowns = CreateAccountsBreakdowns(accounts);

            // The summary echoes the parsed request values, so callers see the basis and the
            // year-end flag that were actually applied.
            return CreateProfitAndLossSummaries(startDate, endDate, reportingBasis, yearEndAdjust, accountBreakdowns);
        }

        /// <summary>
        /// Always returns a list holding exactly one summary; an empty breakdown list still
        /// produces that summary.
        /// </summary>
        private static IEnumerable<ProfitAndLossSummary> CreateProfitAndLossSummaries(
            DateTime startDate,
            DateTime endDate,
            ReportingBasis reportingBasis,
            bool yearEndAdjust,
            List<AccountsBreakdown> accountBreakdowns)
        {
            return new List<ProfitAndLossSummary>
            {
                new ProfitAndLossSummary
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    ReportingBasis = reportingBasis,
                    YearEndAdjust = yearEndAdjust,
                    AccountsBreakdown = accountBreakdowns
                }
            };
        }

        private static List<AccountsBreakdown> CreateAccountsBreakdowns(IEnumerable<IRptProfitAndLossAccrual> accounts)
        {
            // Header rows are dropped and the rest are sorted by AccountType. OrderBy is stable,
            // so rows of the same type keep the report's order.
            var orderedAccrualAccounts = accounts.Where(accrual => !accrual.IsHeader).OrderBy(accrual => accrual.AccountType);
            var accountBreakdowns = new List<AccountsBreakdown>();
            foreach (var accrual in orderedAccrualAccounts)
            {
                // Each balance is rounded to two decimal places by RoundingUtility. A missing Uid
                // becomes Guid.Empty through GetValueOrDefault.
                accountBreakdowns.Add(new AccountsBreakdown
                {
                    AccountTotal = RoundingUtility.Round(accrual.Balance, 2),    
                    Account = new AccountLink
                    {
                        UID = accrual.Uid.GetValueOrDefault(),
                        DisplayID = accrual.Identifier,
                        Name = accrual.AccountName,
                    }
                });
            }

            return accountBreakdowns;
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return null;
        }
    }
}
