/*
 * Serves accounts of a company file as API Account objects: a column-limited query with related
 * rows is fetched through ApiAdapter, each row is mapped to an Account, and account numbers are
 * set from a company file preference. Accounts whose AcctType is 3 also go through
 * ApplyProfitSplit, and their balances are copied back only when it returns true. A single-item
 * request depends on instance state: GetSelectedItemPredicate must run first on the same instance,
 * because it stores the key that GetApiEntities filters by in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.ARLive.CommonLedger;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities.ARLive.Account;


namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class AccountRepositoryQueryHelper : QueryHelperBase2<AccountEntity, Account>
	{
		/// <summary>
		/// Written by GetSelectedItemPredicate and read by GetApiEntities, so one instance carries
		/// the selected key from one call to the next.
		/// </summary>
		private Guid _surrogateKey;

		public AccountRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
			: base(requestLogWriter)
		{
		}

		public override IQueryable<Account> GetApiEntities(ApiCompanyFile accountRightCompanyFile, SD.LLBLGen.Pro.ORMSupportClasses.IPredicate entityFilter = null)
		{
			var accounts = GetApiEntityQuery();

			// Both the adapter and the profiling scope are disposed when the method returns, and
			// the profiling label names this class, method and entity type.
			using (var adapter = new ApiAdapter(accountRightCompanyFile))
			using (new StopwatchProfiling(RequestLogWriter,
											$"{nameof(AccountRepositoryQueryHelper)}::{nameof(GetApiEntities)}({typeof(Account).Name})"))
			{
				// Only the columns and prefetch paths chosen in GetApiEntityQuery are loaded, so
				// everything below reads from these in-memory entities.
				var huxleyAccountEntities = adapter.FetchQueryEntity(accounts);
				// For each account with AcctType 3, the parent record id is null when there is no
				// parent and the balance is 0 when there is no balance row. SingleOrDefault throws
				// if an account has more than one balance row.
				var equityAccounts = huxleyAccountEntities.Where(a => a.AcctType == 3)
														   .Select(a => new EquityAccount
														   {
															   AccountRecordId = a.RecordId,
															   ParentAccountRecordId = a.Account.Maybe(t => (int?)t.RecordId),
															   CurrentBalance = a.AccountBalances.SingleOrDefault().Maybe(b => b.CurrentBalance, 0)
														   })
														   .ToList();

				// Mapping reads only the fields that GetApiEntityQuery includes, so a field added
				// here must also be added to that query.
				var accountList = huxleyAccountEntities.Select(a => MapHuxleyLLBLEntityToApiEntity(a, accountRightCompanyFile)).ToList();
				accountList = SetAccountNumber(accountList, accountRightCompanyFile);
				// The equity records are passed in their current state, and their CurrentBalance
				// values are copied back to the accounts only when the call returns true.
				var recordAppliedProfitSplit = equityAccounts.ApplyProfitSplit(
																			   accountRightCompanyFile.CompanyFile);
				if (recordAppliedProfitSplit)
				{
					foreach (var equityAccount in equityAccounts)
					{
						// A match always exists, because RawRecordId is set from the same RecordId
						// the equity record was built from; First would throw otherwise.
						var account = accountList.First(a => a.RawRecordId == equityAccount.AccountRecordId);
						account.CurrentBalance = equityAccount.CurrentBalance;
					}
				}

				// The predicate's contents are not read here. When any filter is given, the result
				// is narrowed to the key stored by GetSelectedItemPredicate, so a filter passed
				// without that call yields no accounts unless an account's UID equals Guid.Empty.
				if (entityFilter != null)
				{
					accountList = accountList.Where(a => a.UID == _surrogateKey).ToList();
				}

				return accountList.AsQueryable();
			}
		}

		protected override Guid GetEntityIdentifier(AccountEntity huxleyEntity)
		{
			// A null Uid becomes Guid.Empty.
			return huxleyEntity.Uid.GetValueOrDefault();
		}

		public override Func<AccountEntity, ApiCompanyFile, Account> MapHuxleyLLBLEntityToApiEntity
		{
			get
			{
				// Links to the tax code, parent account and currency are null when the related
				// entity was not loaded or is absent. Classification and Type are direct casts of
				// the stored integers.
				return (ae, cf) => new Account
				{
					RawRecordId = ae.RecordId,
					RowVersion = ae.ChangeCtr.ToLong(),
					DisplayID = ae.Identifier,
					Name = ae.AccountName,
					Description = ae.AccountDescription,
					IsActive = ae.IsVisible,
					IsHeader = ae.IsHeader,
					Level = ae.ChartLevel,
					Classification = (Classification)ae.AcctType,
					Type = (AccountType)ae.SubAcctType,

					OpeningBalance = ae.ConversionOpeningBalance,
					CurrentBalance = ae.AccountBalances.SingleOrDefault().Maybe(a => a.CurrentBalance),
					BankingDetails = ae.AccountBankDetails.SingleOrDefault().Maybe(a => a.GetNewBankingDetails(cf)),
					UID = GetEntityIdentifier(ae),
					LastModified = ae.LastModified,
					LastReconciledDate = ae.LastReconcileDate,
					TaxCode = ae.TaxCode == null
						? null
						: new TaxCodeLink { Code = ae.TaxCode.Code, UID = ae.TaxCode.Uid.GetValueOrDefault() },
					ParentAccount = ae.Account == null
						? null
						: new AccountLink
						{
							UID = ae.Account.Uid.GetValueOrDefault(),
							DisplayID = ae.Account.Identifier,
							Name = ae.Account.AccountName
						},
					ForeignCurrency = ae.Currency == null
						? null
						: new CurrencyLink
						{
							Name = ae.Currency.Name,
							Code = ae.Currency.Code,
							UID = ae.Currency.Uid.GetValueOrDefault()
						}
				};
			}
		}

		public override SD.LLBLGen.Pro.ORMSupportClasses.IPredicate GetSelectedItemPredicate(string id)
		{
			// The id is parsed twice. A malformed string throws FormatException and a null string
			// throws ArgumentNullException, before the field is changed.
			_surrogateKey = new Guid(id);
			return AccountFields.Uid == new Guid(id);
		}

		public override SD.LLBLGen.Pro.QuerySpec.EntityQuery<AccountEntity> GetApiEntityQuery()
		{
			QueryFactory factory = new QueryFactory();
			// Include limits the main fetch to these columns, and the prefetch paths load the tax
			// code, parent account, balance, currency and bank details. The bank detail and
			// banking detail paths use exclusions instead, so they load every column except
			// RecordId and ChangeCtr.
			return factory.Account.Include(AccountFields.Identifier,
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
										   AccountFields.IsHeader,
										   AccountFields.Uid,
										   AccountFields.LastModified,
										   AccountFields.LastReconcileDate,
										   AccountFields.ForeignCurrencyId)
							  .WithPath(AccountEntity.PrefetchPathTaxCode.WithInclusions(
										 TaxCodeFields.Code,
										 TaxCodeFields.Uid))
							  .WithPath(AccountEntity.PrefetchPathAccount.WithInclusions(
										 AccountFields.RecordId,
										 AccountFields.Identifier,
										 AccountFields.AccountName,
										 AccountFields.Uid))
							  .WithPath(AccountEntity.PrefetchPathAccountBalances.WithInclusions(
										 AccountBalanceFields.CurrentBalance))
							  .WithPath(AccountEntity.PrefetchPathAccountBankDetails.WithExclusions(
										 AccountBankDetailFields.RecordId,
										 AccountBankDetailFields.ChangeCtr)
																.WithSubPath(AccountBankDetailEntity.PrefetchPathBankingDetail.WithExclusions(
																				BankingDetailFields.RecordId,
																				BankingDetailFields.ChangeCtr)))
							  .WithPath(AccountEntity.PrefetchPathCurrency.WithInclusions(
										 CurrencyFields.Code,
										 CurrencyFields.Name,
										 CurrencyFields.Uid));
		}

		/// <summary>
		/// Set the account number as an int.
		/// If UseAlphaAccountIndentifier is true set the AccountNumber to -1, otherwise set it based on the Identifier.
		/// </summary>
		private List<Account> SetAccountNumber(List<Account> accounts, ApiCompanyFile accountRightCompanyFile)
		{
			// The preference is read once per call and applies to the whole list.
			if (UseAlphaAccountIdentifier(accountRightCompanyFile))
			{
				// For example, a list of three accounts all get Number -1 in this branch, whatever
				// their DisplayID.
				accounts.ForEach(ae => { ae.Number = -1; });
			}
			else
			{
				// The same list is changed in place, so the returned reference is the caller's
				// list.
				accounts.ForEach(ae => { ae.Number = AccountUtility.GetIntAccountNumberFromIdentifier(ae.DisplayID); });
			}

			return accounts;
		}

		/// <summary>
		/// Each call goes back to CompanyFileHelper.GetPreferences, so the value is not cached in
		/// this class.
		/// </summary>
		private bool UseAlphaAccountIdentifier(ApiCompanyFile apiCompanyFile)
		{
			// get the preference for UseAlphaAccountIdentifier from the company file settings
			return CompanyFileHelper.GetPreferences(apiCompanyFile).UseAlphaAccountIdentifier;
		}
	}
}
