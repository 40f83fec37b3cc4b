/*
 * Maps a version 1 API Account onto the Huxley account aggregate for the repository's writes. The
 * repository pairs a query helper with the command helper below, and both are built around the
 * same request log writer. The mapping validates the Id first, because the account type and number
 * are cut from it. It then copies the plain fields, resolves the tax code and fills the banking
 * details according to the compliance region.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class AccountRepository : AccountRightRepository<IAccount, IRepositoryCommandHelper<IAccount, Account, IAccountService>, IAccountService, AccountEntity, Account>
    {
        /// <summary>
        /// Builds its own query and command helpers and hands each one the same log writer.
        /// </summary>
        public AccountRepository(IApiRequestLogWriter requestLogWriter)
            : this(new AccountRepositoryQueryHelper(requestLogWriter), new AccountRepositoryCommandHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Internal, so only code in this assembly can supply ready-made helpers.
        /// </summary>
        internal AccountRepository(IRepositoryQueryHelper<AccountEntity, Account> queryHelper, IRepositoryCommandHelper<IAccount, Account, IAccountService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }

    internal class AccountRepositoryCommandHelper : CommandHelperBase<IAccount, Account, IAccountService>
    {
        public AccountRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        public override IAccount MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Account apiEntity, IAccount huxleyAggregate, params object[] args)
        {
            // Runs before the two Id extractions below, which read the account type and the
            // account number from the same string.
            apiEntity.Id.ValidateAccountIdFormat<Account>(a => a.Id);

            // The API row version becomes the aggregate's change counter bytes.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.AccountType = (VALNEVIK.Huxley.API.AccountType)apiEntity.Id.ExtractAccountType();
            huxleyAggregate.AccountNumber = apiEntity.Id.ExtractAccountNumber();
            huxleyAggregate.AccountName = apiEntity.AccountName;
            huxleyAggregate.AccountDescription = apiEntity.AccountDescription;
            huxleyAggregate.IsHeader = apiEntity.IsHeader;
            // Visibility is the inverse of the API's inactive flag.
            huxleyAggregate.IsVisible = !apiEntity.IsInactive;
            huxleyAggregate.OpeningBalance.Value = apiEntity.OpeningAccountBalance;
            // A blank or whitespace TaxCodeId clears the tax code; any other value is looked up by
            // code, and its record Id is stored.
            huxleyAggregate.TaxCodeId = string.IsNullOrWhiteSpace(apiEntity.TaxCodeId)
                ? (int?)null
                : new TaxCodeLookup(companyFile).GetTaxCode<Account>(apiEntity.TaxCodeId, a => a.TaxCodeId).Id;

            // When the API entity has no banking details, they are removed from the aggregate and
            // the method returns early, skipping the region handling below.
            if (apiEntity.BankingDetails == null)
            {
                huxleyAggregate.BankingDetails = null;
                return huxleyAggregate;
            }

            if (huxleyAggregate.BankingDetails == null)
            {
                // An aggregate without banking details gets a new one from the account service
                // before any fields are copied into it.
                huxleyAggregate.BankingDetails = companyFile.CreateService<IAccountService>().GetNewAccountBankDetail();
            }

            var bankingDetails = apiEntity.BankingDetails;
            var bankDetails = huxleyAggregate.BankingDetails.BankDetails;
            string accountNumber;
            // Australia takes a BSB and an account number; every other region takes the NZ form,
            // with a statement code and reference.
            switch (companyFile.CompanyFile.ProductProfile.ComplianceRegion)
            {
                case ComplianceRegion.Australia:
                    // Validated only when an account number was given, because the call is
                    // null-conditional.
                    bankingDetails.BankAccountNumber?.ValidateBankAccountFormatAustralia<BankingDetails>(a => a.BankAccountNumber);
                    bankDetails.BankNumber = bankingDetails.ExtractBSBNumberAustralia();
                    accountNumber = bankingDetails.ExtractBankNumberAustralia();
                    break;
                default:
                    bankDetails.BankNumber = null;
                    bankDetails.Detail2 = bankingDetails.StatementCode;
                    bankDetails.Detail3 = bankingDetails.StatementReference;
                    accountNumber = bankingDetails.ExtractBankAccountNumberNZ();
                    break;
            }

            huxleyAggregate.BankingDetails.BankCode = bankingDetails.BankCode;
            huxleyAggregate.BankingDetails.CompanyTradingName = bankingDetails.CompanyTradingName;
            huxleyAggregate.BankingDetails.CreateBankFile = bankingDetails.CreateBankFile;
            huxleyAggregate.BankingDetails.DirectEntryUserId = bankingDetails.DirectEntryUserId;
            huxleyAggregate.BankingDetails.IncludeSelfBalancingTransaction = bankingDetails.IncludeSelfBalancingTransaction;
            bankDetails.AccountName = bankingDetails.BankAccountName;
            // CreateBankFile decides where the number goes: true puts it in ABAAccountNumber and
            // leaves AccountNumber empty, and false does the reverse.
            bankDetails.AccountNumber = bankingDetails.CreateBankFile ? string.Empty : accountNumber;
            bankDetails.ABAAccountNumber = bankingDetails.CreateBankFile ? accountNumber : string.Empty;
            bankDetails.Detail1 = bankingDetails.StatementParticulars;

            return huxleyAggregate;
        }

        protected override string GetIdFromAggregate(IAccount huxleyAggregate)
        {
            // The API Id is rebuilt from the aggregate by ToAccountId.
            return huxleyAggregate.ToAccountId();
        }
    }
}
