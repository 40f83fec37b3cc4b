/*
 * Fetches accounts for one company file, maps each fetched entity to the API Account contract, and
 * recalculates equity balances through a profit-split step before returning the list.
 * GetApiEntityQuery selects the columns and prefetch paths that the mapper reads, and
 * GetApiEntities runs that query inside a timed adapter scope. GetSelectedItemPredicate stores the
 * requested id in instance state, and GetApiEntities reads it again when a filter predicate is
 * passed. Because of that, both calls must be made on the same instance, with the predicate built
 * first.
 */
using System;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.ARLive.CommonLedger;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class AccountRepositoryQueryHelper : QueryHelperBase<AccountEntity, Account>
    {
        /// <summary>
        /// Set by GetSelectedItemPredicate and read by GetApiEntities, so a single instance carries
        /// the id from one call to the next.
        /// </summary>
        private string _surrogateKey;

        public AccountRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        public override IQueryable<Account> GetApiEntities(ApiCompanyFile accountRightCompanyFile, ODataQueryOptions options,
            IPredicate entityFilter = null)
        {
            var query = GetApiEntityQuery();

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                using (new StopwatchProfiling(RequestLogWriter, $"AccountRepositoryQueryHelper::GetApiEntities({typeof(Account).Name})"))
                {
                    // One fetch loads every account row and its prefetched relations. Both the
                    // equity list and the mapped list below are built from this same result set.
                    var results = adapter.FetchQueryEntity(query);

                    // Rows with AcctType 3 are copied into EquityAccount records for the profit
                    // split. The parent id is null when no parent account was prefetched. The
                    // balance is 0 when there is no balance row, and SingleOrDefault throws if
                    // there is more than one.
                    var equityAccounts = results
                        .Where(a => a.AcctType == 3)
                        .Select(a => new EquityAccount {
                            AccountRecordId = a.RecordId,
                            ParentAccountRecordId = a.Account.Maybe(t => (int?)t.RecordId),
                            CurrentBalance = a.AccountBalances.SingleOrDefault().Maybe(b => b.CurrentBalance, 0m)
                        })
                        .ToList();

                    // Every account is mapped, including the equity accounts, so their balances
                    // start at the stored value and are replaced below only if the split applies.
                    var accounts = results.Select(a => MapHuxleyLLBLEntityToApiEntity(a, accountRightCompanyFile)).ToList();

                    // Apply any profit split calculations.
                    if (equityAccounts.ApplyProfitSplit(accountRightCompanyFile.CompanyFile))
                    {
                        foreach (var equityAccount in equityAccounts)
                        {
                            // Both lists come from the same results, so First always finds a match
                            // by RawRecordId here.
                            var apiAccount = accounts.First(a => a.RawRecordId == equityAccount.AccountRecordId);
                            apiAccount.CurrentAccountBalance = equityAccount.CurrentBalance;
                        }
                    }

                    // When a filter predicate is supplied, the mapped list is narrowed in memory
                    // to the one Id saved by GetSelectedItemPredicate.
                    if (entityFilter != null)
                        accounts = accounts.Where(a => a.Id == _surrogateKey).ToList();

                    // The list is wrapped with AsQueryable, so any later query operators run in
                    // memory over these objects.
                    return accounts.AsQueryable();
                }
            }
        }

        /// <summary>
        /// IsInactive is the inverse of IsVisible, and RowVersion is the ChangeCtr bytes turned
        /// into a long. Parent id, tax code, balance and banking details each come from a
        /// prefetched relation. A missing parent, tax code or bank detail row gives null, and a
        /// missing balance row gives 0.
        /// </summary>
        public override Func<AccountEntity, ApiCompanyFile, Account> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                return (ae, cf) => new Account {
                    RawRecordId = ae.RecordId,
                    RowVersion = ae.ChangeCtr.ToLong(),
                    Id = ae.ToAccountId(),
                    AccountNumber = ae.AccountNumber,
                    AccountName = ae.AccountName,
                    AccountDescription = ae.AccountDescription,
                    IsInactive = !ae.IsVisible,
                    IsHeader = ae.IsHeader,
                    TaxCodeId = ae.TaxCode.Maybe(t => t.Code),
                    AccountLevel = ae.ChartLevel,
                    AccountType = (AccountType?)ae.AcctType,
                    SubType = (SubAccountType?)ae.SubAcctType,
                    OpeningAccountBalance = ae.ConversionOpeningBalance,
                    ParentAccountId = ae.Account.Maybe(t => t.ToAccountId()),
                    CurrentAccountBalance = ae.AccountBalances.SingleOrDefault().Maybe(a => a.CurrentBalance, 0m),
                    BankingDetails = ae.AccountBankDetails.SingleOrDefault().Maybe(a => Extensions.GetNewBankingDetails(a, cf))
                };
            }
        }

        /// <summary>
        /// Splits the surrogate id into two parts: the first is matched against AcctType and the
        /// second against AccountNumber, joined with &amp; so both must hold. It also saves the raw
        /// id for the in-memory narrowing in GetApiEntities.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id)
        {
            _surrogateKey = id;

            var splitId = id.SplitAccountSurrogateKey();
            return AccountFields.AcctType == splitId.Item1 & AccountFields.AccountNumber == splitId.Item2;
        }

        public override EntityQuery<AccountEntity> GetApiEntityQuery()
        {
            // Only the listed account columns are loaded. The prefetch paths supply TaxCode, the
            // parent Account, AccountBalances and AccountBankDetails, which the mapper reads, so
            // dropping one of them leaves that mapped value empty.
            var query = new QueryFactory().Account.Include(AccountFields.AccountNumber,
                    AccountFields.AccountDescription,
                    AccountFields.AccountName,
                    AccountFields.AcctType,
                    AccountFields.ChartLevel,
                    AccountFields.RecordId,
                    AccountFields.ChangeCtr,
                    AccountFields.ParentPtr,
                    AccountFields.IsVisible,
                    AccountFields.SubAcctType,
                    AccountFields.ConversionOpeningBalance,
                    AccountFields.IsHeader)
                .WithPath(AccountEntity.PrefetchPathTaxCode,
                    path => path.WithInclusions(TaxCodeFields.Code))
                .WithPath(AccountEntity.PrefetchPathAccount,
                    path => path.WithInclusions(AccountFields.RecordId, AccountFields.AcctType, AccountFields.AccountNumber))
                .WithPath(AccountEntity.PrefetchPathAccountBalances,
                    path => path.WithInclusions(AccountBalanceFields.CurrentBalance))
                .WithPath(AccountEntity.PrefetchPathAccountBankDetails, 
                    bankDetailsPath => bankDetailsPath
                        .WithExclusions(AccountBankDetailFields.RecordId, AccountBankDetailFields.ChangeCtr)
                        .WithSubPath(AccountBankDetailEntity.PrefetchPathBankingDetail, BankingDetailPath =>
                            BankingDetailPath.WithExclusions(BankingDetailFields.RecordId, BankingDetailFields.ChangeCtr)));

            return query;
        }
    }
}
