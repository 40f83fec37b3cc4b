/*
 * Serves the account budget resource for one company file: the repository hands reads to a query
 * helper and updates to a command helper. A read loads every stored monthly budget row and assigns
 * each row to a fiscal year using the file's last fiscal month. It then gives each non-header
 * account that has no rows twelve zero months and builds one AccountBudget per fiscal year. An
 * update validates the request and zeroes every balance sheet and profit and loss budget row of
 * the requested fiscal year. It then writes the request's amounts over those rows, saves, and
 * reads the year back through the query helper.
 */
using System.Linq;
using System.Web.Http.OData;
using System.Web.Http.OData.Query;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Holds no budget logic of its own; each operation forwards its arguments unchanged to the
    /// query or command helper injected through the constructor.
    /// </summary>
    public class AccountBudgetRepository : OperationRepository<AccountBudget, AccountBudget>
    {
        private readonly IAccountBudgetRepositoryQueryHelper _accountBudgetRepositoryQueryHelper;
        private readonly IAccountBudgetRepositoryCommandHelper _accountBudgetRepositoryCommandHelper;

        public AccountBudgetRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IAccountBudgetRepositoryQueryHelper accountBudgetRepositoryQueryHelper, IAccountBudgetRepositoryCommandHelper accountBudgetRepositoryCommandHelper)
            : base(requestLogWriter, commandContext)
        {
            _accountBudgetRepositoryQueryHelper = accountBudgetRepositoryQueryHelper;
            _accountBudgetRepositoryCommandHelper = accountBudgetRepositoryCommandHelper;
        }

        protected override AccountBudget GetOperation(ApiCompanyFile file, string id, string originalRequestUri)
        {
            return _accountBudgetRepositoryQueryHelper.GetOperation(file, id, originalRequestUri);
        }

        public override IQueryable<AccountBudget> GetRangeOperation(ApiCompanyFile file, string originalRequestUri, ODataQueryOptions oDataQueryOptions)
        {
            return _accountBudgetRepositoryQueryHelper.GetRangeOperation(file, originalRequestUri, oDataQueryOptions);
        }

        public override AccountBudget UpdateOperation(ApiCompanyFile companyFile, AccountBudget request, OperationContext operationContext)
        {
            return _accountBudgetRepositoryCommandHelper.UpdateOperation(companyFile, request, operationContext);
        }
    }

    internal partial class AccountBudgetRepositoryCommandHelper : OperationHelper<AccountBudget, AccountBudget>, IAccountBudgetRepositoryCommandHelper
    {
        private readonly IApiRequestLogWriter _requestLogWriter;
        private readonly ICommandContext _commandContext;
        private readonly IAccountBudgetRepositoryQueryHelper _queryHelper;

        public AccountBudgetRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IAccountBudgetRepositoryQueryHelper queryHelper)
        {
            _requestLogWriter = requestLogWriter;
            _commandContext = commandContext;
            _queryHelper = queryHelper;
        }

        /// <summary>
        /// Updates go through UpdateOperation only; the generic execute path of the base helper is
        /// refused here.
        /// </summary>
        public override AccountBudget ExecuteInternal(VALNEVIK.AccountRight.API.Core.Interfaces.IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, AccountBudget request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaces the whole fiscal year rather than patching it: every stored row in the year is
        /// set to zero first, so any account or month left out of the request ends up with a zero
        /// amount.
        /// </summary>
        public AccountBudget UpdateOperation(ApiCompanyFile companyFile, AccountBudget request, OperationContext operationContext)
        {
            // Data must be set before Validate and PopulateAccountBudgetAmounts run, because both
            // read the fiscal year and account lookups through it.
            Data = new DependentData(_commandContext, companyFile, request);

            var results = Validate(request).ToList();

            // Any result rejects the whole request, including the warning-severity fiscal year
            // error, so nothing is saved unless validation is completely clean.
            if (results.Any())
            {
                throw new ValidationException(results);
            }

            // The fiscal year is named after the calendar year it ends in. For example,
            // FinancialYear 2024 with LastFiscalMonth 6 gives an end of June 2024, and a start one
            // year back plus one month, which is July 2023.
            var lastFiscalMonth = Data.GetCurrentFiscalYear().LastFiscalMonth;
            var requestFinancialYearEndDate = new DateTime(request.FinancialYear, lastFiscalMonth, 1);
            var previousFinancialYearStartDate = requestFinancialYearEndDate.AddYears(-1).AddMonths(1);
            var accountBudgetService = companyFile.CreateService<IAccountBudgetService>();
            var budgets = accountBudgetService.GetAllBalanceSheetItemsByDateRange(previousFinancialYearStartDate.Year, previousFinancialYearStartDate.Month, requestFinancialYearEndDate.Year, requestFinancialYearEndDate.Month)
                .Concat(accountBudgetService.GetAllProfitAndLossItemsByDateRange(previousFinancialYearStartDate.Year, previousFinancialYearStartDate.Month, requestFinancialYearEndDate.Year, requestFinancialYearEndDate.Month)).ToList();

            // Zeroing happens before the request amounts are applied, so only months named in the
            // request keep a non-zero value.
            budgets.ForEach(a => a.Amount = 0);
            PopulateAccountBudgetAmounts(request, budgets);
            accountBudgetService.Update(budgets);
            // The year number is passed as the id string, so the response comes from a fresh read
            // of what was stored rather than from the request.
            return _queryHelper.GetOperation(companyFile, request.FinancialYear.ToString(), null);
        }

        /// <summary>
        /// Indexes the fetched rows by internal account id, then maps each requested account UID to
        /// that id through the account lookup. Indexers and Find are used directly, so each
        /// requested account must be in both the lookup and the fetched rows. Each requested month
        /// must also match a fetched row on Year and Month.
        /// </summary>
        private void PopulateAccountBudgetAmounts(AccountBudget request, IEnumerable<IAccountBudget> budgets)
        {
            var accounts = budgets.GroupBy(a => a.AccountId).ToDictionary(g => g.Key, g => g.ToList());

            // Null Budgets or null MonthlyBudgets are treated as empty, so they change nothing
            // beyond the earlier zeroing.
            foreach (var ab in request.Budgets ?? new AccountMonthlyBudget[0])
            {
                var account = Data.GetAccounts()[ab.Account.UID];
                var existingBudgets = accounts[account.Id];

                foreach (var mb in ab.MonthlyBudgets ?? new MonthlyBudget[0])
                {
                    // Copied into a local so the Find predicate captures this iteration's value.
                    var budget = mb;
                    existingBudgets.Find(m => m.Year == budget.Year && m.Month == budget.Month).Amount = budget.Amount;
                }
            }
        }

        /// <summary>
        /// Builds a lazy chain of results. The fiscal year check comes first, followed by
        /// per-account and per-month checks that carry the account's index (line) and the month's
        /// index (line2) in the request so each error can be located. The caller materialises it
        /// once with ToList.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(AccountBudget request)
        {
            var results = Enumerable.Empty<ValidationResult>();
            var currentFiscalYear = Data.GetCurrentFiscalYear().CurrentFiscalYear;
            var lastFiscalMonth = Data.GetCurrentFiscalYear().LastFiscalMonth;

            // Only the current fiscal year or the one after it can be set. For example, if the
            // current year is 2024, requests for 2024 or 2025 pass and 2023 fails.
            if (request.FinancialYear != currentFiscalYear && request.FinancialYear != currentFiscalYear + 1)
            {
                results = results.Concat(new[] { ValidationErrorCodes.FiscalYearVoid.AsError().AndDetails(JSonPath.PathFor<AccountBudget, int>(b => b.FinancialYear)).WithSeverity(Severity.Warning).AsResult() });
            }

            // An account UID not found in the lookup yields null rather than throwing, and the
            // header check yields false for it, so an unknown account is reported only by the
            // existence check.
            Func<Guid, int?> accountIdSelector = g => Data.GetAccounts().ContainsKey(g) ? Data.GetAccounts()[g].Id : default(int?);
            Func<Guid, bool?> accountIsHeaderSelector = g => Data.GetAccounts().ContainsKey(g) && Data.GetAccounts()[g].IsHeader;

            results = results.Concat((request.Budgets ?? new AccountMonthlyBudget[0])
                .SelectMany((ab, line) => ValidateAccountBudget(ab, line)));

            return results;

            // Concatenates the account existence check, the header check and the checks for each
            // monthly entry, in that order.
            IEnumerable<ValidationResult> ValidateAccountBudget(AccountMonthlyBudget ab, int line)
            {
                return Enumerable.Concat(
                    Enumerable.Concat(
                        Enumerable.Concat(Enumerable.Empty<ValidationResult>(), ValidateAccountExists(line, ab, accountIdSelector)),
                        ValidateAccountIsNotHeader(line, ab, accountIsHeaderSelector)),
                    ((ab.MonthlyBudgets ?? new MonthlyBudget[0]).SelectMany((mb, line2) =>
                    ValidateMonthlyBudget(mb, line2))));
                IEnumerable<ValidationResult> ValidateMonthlyBudget(MonthlyBudget mb, int line2)
                {
                    return Enumerable.Concat(
                        Enumerable.Concat(
                            Enumerable.Concat(Enumerable.Empty<ValidationResult>(),
                                    ValidateMonthInCurrentFiscalYear(request, line, mb, line2, lastFiscalMonth)),
                                ValidateAmountIsValid(line, mb, line2)), ValidateMonthIsValid(line, mb, line2));
                }
            }
        }

        /// <summary>
        /// Recreated at the start of each UpdateOperation, so values from one update do not carry
        /// over into the next.
        /// </summary>
        private DependentData Data { get; set; }

        /// <summary>
        /// Wraps the fiscal year and account lookups in memoized functions so the repeated calls
        /// from validation and population can share one result per update.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, AccountBudget budget)
            {
                GetCurrentFiscalYear = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetCurrentFiscalYear(apiCompanyFile));
                // The account lookup covers only the distinct account UIDs named in the request.
                // The lambda reads budget.Budgets only when it is invoked, and with null Budgets
                // no code path invokes it.
                GetAccounts = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetAccountLookup(apiCompanyFile, budget.Budgets.Select(b => b.Account.UID).Distinct().ToArray()));
            }

            public Func<IDictionary<Guid, IAccountLookup>> GetAccounts { get; private set; }
            public Func<AccountingPropertyEntity> GetCurrentFiscalYear { get; private set; }
        }
    }

    internal partial class AccountBudgetRepositoryQueryHelper : ODataQueryHelper<AccountBudget>, IAccountBudgetRepositoryQueryHelper
    {
        /// <summary>
        /// Returns the in-memory result as a queryable; the OData options are passed along, but Get
        /// does not read them.
        /// </summary>
        public IQueryable<AccountBudget> GetRangeOperation(ApiCompanyFile file, string originalRequestUri, ODataQueryOptions oDataQueryOptions)
        {
            return Get(file, null, oDataQueryOptions).AsQueryable();
        }

        public AccountBudget GetOperation(ApiCompanyFile file, string financialYear, string originalRequestUri)
        {
            return Get(file, financialYear).SingleOrDefault();
        }

        /// <summary>
        /// Loads the accounting property, all budget rows and the account links within a single
        /// adapter scope, then does all grouping and shaping in memory.
        /// </summary>
        private IEnumerable<AccountBudget> Get(ApiCompanyFile file, string financialYear = null, ODataQueryOptions oDataQueryOptions = null)
        {
            int financialYearFilter;
            List<AccountBudgetDto> allBudgets;
            Dictionary<int, AccountLink> accounts;
            AccountingPropertyDto accountingProperty;
            List<AccountLinkQueryDto> list;

            using (var apiAdapter = new ApiAdapter(file))
            {
                accountingProperty = apiAdapter.FetchQuery<AccountingPropertyDto>(GetAccountingPropertiesQuery()).Single();
                allBudgets = apiAdapter.FetchQuery<AccountBudgetDto>(GetAccountBudgetsQuery()).ToList();
                list = apiAdapter.FetchQuery<AccountLinkQueryDto>(AdapterLinkHelpers.AccountLinkQuery());
                accounts = AdapterLinkHelpers.GetAccountLinks(apiAdapter, list);
            }


            // A null or non-numeric year leaves the filter at 0, which disables year filtering and
            // returns every fiscal year that has rows.
            int.TryParse(financialYear, out financialYearFilter);

            var lastMonth = accountingProperty.LastFiscalMonth;
            // A month after the last fiscal month belongs to the next fiscal year. With lastMonth
            // 6, July 2023 falls in fiscal year 2024, and June 2024 also falls in 2024.
            var yearBudgetGroup = allBudgets
                .Select(x => new { FiscalYear = x.Year + (x.Month > lastMonth ? 1 : 0), Budget = x })
                .Where(arg => financialYearFilter == 0 || financialYearFilter == arg.FiscalYear)
                .GroupBy(x => x.FiscalYear, x => x.Budget)
                .ToDictionary(x => x.Key, x => x.ToList());

            // Only fiscal years that already have at least one stored row are padded; a year with
            // no rows at all produces no AccountBudget.
            foreach (var yearBudget in yearBudgetGroup)
            {
                foreach (var account in list.Where(x => !x.IsHeader))
                {
                    if (yearBudget.Value.All(a => a.AccountId != account.RecordId))
                    {
                        for (int i = 1; i <= 12; i++)
                        {
                            // Calendar years are recovered from the fiscal year. With FY 2024 and
                            // lastMonth 6, months 7 to 12 get Year 2023 and months 1 to 6 get Year
                            // 2024, so padded rows line up with real ones.
                            yearBudget.Value.Add(new AccountBudgetDto { AccountId = account.RecordId, Month = i, Amount = 0, Year = yearBudget.Key - (i > lastMonth ? 1 : 0) });
                        }
                    }
                }
            }

            // Output is ordered by fiscal year, accounts within a year by DisplayID, and months
            // within an account by Year then Month. Every AccountId found in the rows must have an
            // entry in the accounts link map.
            var budgets = yearBudgetGroup
                .Select(yearbudget => new { yearbudget, budgets = yearbudget.Value.GroupBy(dto => dto.AccountId).ToDictionary(g => g.Key, dtos => dtos.ToList()) })
                .Select(a => new AccountBudget
                {
                    FinancialYear = a.yearbudget.Key,
                    LastMonthInFinancialYear = lastMonth,
                    Budgets = a.budgets
                        .Select(budget => new AccountMonthlyBudget
                        {
                            Account = accounts[budget.Key],
                            MonthlyBudgets = budget.Value
                                .Select(x => new MonthlyBudget
                                {
                                    Month = x.Month,
                                    Year = x.Year,
                                    Amount = x.Amount
                                })
                                .OrderBy(x => x.Year).ThenBy(x => x.Month).ToArray()
                        })
                        .OrderBy(b => b.Account.DisplayID).ToArray()
                })
                .OrderBy(x => x.FinancialYear)
                .ToList();

            return budgets;
        }
    }

    /// <summary>
    /// Accounting settings of the company file; LastFiscalMonth is a calendar month from 1 to 12
    /// and drives every fiscal year boundary above.
    /// </summary>
    public class AccountingPropertyDto
    {
        public int CurrentFiscalYear { get; set; }

        public int LastFiscalMonth { get; set; }
    }

    /// <summary>
    /// One stored budget amount for an account in one calendar Year and Month; the fiscal year is
    /// derived from these, not stored.
    /// </summary>
    public class AccountBudgetDto
    {
        public int Month { get; set; }

        public int Year { get; set; }

        public decimal Amount { get; set; }

        public int AccountId { get; set; }
    }
}
