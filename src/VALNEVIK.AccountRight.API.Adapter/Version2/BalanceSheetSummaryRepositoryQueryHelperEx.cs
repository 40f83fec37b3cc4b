/*
 * Produces a one-item balance sheet summary from the request's query string. GetEntities points
 * the extractor at the original request URI and runs the validation manager on it. It then reads
 * the as-of date, year-end flag and optional reporting basis, fetches report rows from the
 * accounts reports service, and turns the non-header rows into account breakdowns. The key and
 * single-entity lookups return null, so the result is decided by the request URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Accounts;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BalanceSheetSummaryRepositoryQueryHelperEx : QueryHelperEx<BalanceSheetSummary>
    {
        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private readonly IQueryParameterValidationManager _queryParameterValidationManager;

        public BalanceSheetSummaryRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter, IQueryParameterExtractor queryParameterExtractor, IQueryParameterValidationManager queryParameterValidationManager) : base(requestLogWriter)
        {
            _queryParameterExtractor = queryParameterExtractor;
            _queryParameterValidationManager = queryParameterValidationManager;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(String surrogateKey)
        {
            return null;
        }

        protected override IEnumerable<BalanceSheetSummary> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // SetUri has to come before any Get or Has call, because the extractor reads its
            // values from the URI it was given.
            _queryParameterExtractor.SetUri(ApiRequestContext.OriginalRequestUri);
            _queryParameterValidationManager.Validate(ApiRequestContext.OriginalRequestUri, apiCompanyFile);

            DateTime asOfDate = _queryParameterExtractor.GetAsOfDate();
            var yearEndAdjust = _queryParameterExtractor.GetYearEndAdjust();
            // A missing basis stays null instead of taking a default; that null decides both which
            // report is fetched and whether the summary carries a ReportingBasis.
            var reportingBasis = _queryParameterExtractor.HasReportingBasis() ? _queryParameterExtractor.GetReportingBasis() : (ReportingBasis?)null;
            // With year-end adjustment the service is asked for Period13Options.Year, otherwise
            // for Period13Options.Month.
            var period13Option = yearEndAdjust ? Period13Options.Year : Period13Options.Month;

            var presentationAccountsReportsService = apiCompanyFile.CreateService<IPresentationAccountsReportsService>();
            IEnumerable<IRptBalanceSheet> accounts;
            // Only an explicit Cash basis uses the cash report; an accrual basis and an absent
            // basis both go to GetBalanceSheetList.
            if (reportingBasis == ReportingBasis.Cash)
            {
                accounts = presentationAccountsReportsService.GetBalanceSheetCashList(asOfDate, period13Option);
            }
            else
            {
                accounts = presentationAccountsReportsService.GetBalanceSheetList(asOfDate, period13Option);
            }

            var accountBreakdowns = CreateAccountsBreakdowns(accounts);
            return CreateBalanceSheetSummaries(asOfDate, yearEndAdjust, accountBreakdowns, reportingBasis);
        }

        /// <summary>
        /// Both branches return a single summary; they differ only in that ReportingBasis is
        /// assigned just when the request supplied one.
        /// </summary>
        private static IEnumerable<BalanceSheetSummary> CreateBalanceSheetSummaries(DateTime asOfDate, bool yearEndAdjust, List<AccountsBreakdown> accountBreakdowns, ReportingBasis? reportingBasis)
        {
            if (reportingBasis != null)
            {
                return new List<BalanceSheetSummary>
                {
                    new BalanceSheetSummary
                    {
                        AsOfDate = asOfDate,
                        YearEndAdjust = yearEndAdjust,
                        AccountsBreakdown = accountBreakdowns,
                        ReportingBasis = reportingBasis
                    }
                };
            }

            return new List<BalanceSheetSummary>
            {
                new BalanceSheetSummary
                {
                    AsOfDate = asOfDate,
                    YearEndAdjust = yearEndAdjust,
                    AccountsBreakdown = accountBreakdowns
                }
            };
        }

        private static List<AccountsBreakdown> CreateAccountsBreakdowns(IEnumerable<IRptBalanceSheet> accounts)
        {
            // Header rows are dropped and the rest sorted by AccountType; OrderBy is stable, so
            // accounts of the same type keep the order the service returned them in.
            var orderedAccounts = accounts
                .Where(accrual => !accrual.IsHeader)
                .OrderBy(accrual => accrual.AccountType);
            var accountBreakdowns = new List<AccountsBreakdown>();
            foreach (var account in orderedAccounts)
            {
                // Balance is rounded with the Round extension, and an account with a null Uid gets
                // Guid.Empty as its link UID.
                accountBreakdowns.Add(new AccountsBreakdown
                {
                    AccountTotal = account.Balance.Round(),
                    Account = new AccountLink
                    {
                        UID = account.Uid.GetValueOrDefault(),
                        DisplayID = account.Identifier,
                        Name = account.AccountName
                    },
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
