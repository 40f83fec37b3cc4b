/*
 * Maps an API Account onto a Huxley account aggregate for create and update, and translates Huxley
 * validation codes back into API errors. The identifier rules depend on the company file
 * preference for alphanumeric identifiers. In numeric mode the DisplayID, or else a formatted
 * Number, becomes the identifier. In alpha mode DisplayID is required and the parent account is
 * resolved from its UID. Banking details are copied according to the company's compliance region,
 * and only Australia and New Zealand are handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Entities;
using AccountType = VALNEVIK.AccountRight.API.Version2.Contracts.AccountType;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	/// <summary>
	/// Public account repository; the public constructor builds the default query and command
	/// helpers, and the internal one lets callers supply their own.
	/// </summary>
	public class AccountRepository : AccountRightRepository4<IAccount, IRepositoryCommandHelper4<IAccount, Account, IAccountService>, IAccountService, AccountEntity, Account>
	{
		public AccountRepository(IApiRequestLogWriter requestLogWriter) 
            : this(new AccountRepositoryQueryHelper(requestLogWriter), new AccountRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
		{
		}

		internal AccountRepository(IRepositoryQueryHelper2<AccountEntity, Account> queryHelper, IRepositoryCommandHelper4<IAccount, Account, IAccountService> commandHelper, IApiRequestLogWriter requestLogWriter) 
			: base(queryHelper, commandHelper, requestLogWriter)
		{
		}
	}

	public class AccountRepositoryCommandHelper : CommandHelperBase4<IAccount, Account, IAccountService, ICommandContext>
    {
		public AccountRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext) { }

        /// <summary>
        /// Overwrites the supplied aggregate's fields in place and returns that same instance;
        /// validation failures throw ValidationException before the identifier is set.
        /// </summary>
        public override IAccount MapApiEntityToHuxleyAggregate(ApiCompanyFile accountRightCompanyFile, Account apiEntity, IAccount huxleyAggregate, params object[] args)
        {				
            var accountService = accountRightCompanyFile.CreateService<IAccountService>();		
			// RowVersion is stored back as the change counter bytes, which carry the concurrency
			// token the caller sent.
			huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
			huxleyAggregate.AccountDescription = apiEntity.Description;
			huxleyAggregate.AccountName = apiEntity.Name;

			huxleyAggregate.SubType = apiEntity.Type;

			// The company preference chooses which of the two identifier rules below applies.
			if (!UseAlphaAccountIdentifier(accountRightCompanyFile))
			{
				// Both checks are concatenated, so a missing identifier and a missing Type are
				// reported together in one exception.
				var validationResults = ValidateDisplayIdOrAccountNumberMandatory(apiEntity.DisplayID, apiEntity.Number).Concat(ValidateType(apiEntity.Type));

				if (validationResults.Any())
				{
					throw new ValidationException(validationResults);
				}

				// DisplayID wins whenever it is non-null, even if Number is also supplied.
				if (apiEntity.DisplayID != null)
				{
					huxleyAggregate.Identifier = apiEntity.DisplayID;
				}
				else
				{
					// Formatting uses the aggregate's own AccountType, read after SubType has been
					// assigned above.
					huxleyAggregate.Identifier = VALNEVIK.Huxley.Utilities.ARLive.Account.AccountUtility.FormatAccountNumber((int)huxleyAggregate.AccountType, apiEntity.Number);
				}
			}
			else
			{
				var validationResults = ValidateDisplayId(apiEntity.DisplayID);

				if (validationResults.Any())
				{
					throw new ValidationException(validationResults);
				}

				huxleyAggregate.Identifier = apiEntity.DisplayID;
				// In this mode the parent account is set from the API's ParentAccount; in numeric
				// mode ParentAccountId is left unchanged.
				huxleyAggregate.ParentAccountId = GetParentAccountId(apiEntity, accountService, accountRightCompanyFile);
			}

			huxleyAggregate.OpeningBalance.Value = apiEntity.OpeningBalance;
			huxleyAggregate.IsHeader = apiEntity.IsHeader;
			huxleyAggregate.IsVisible = apiEntity.IsActive;
			((ISAPIAccount)huxleyAggregate).UID = apiEntity.UID;

			// A null TaxCode clears the link; otherwise the code is resolved by its UID to the
			// internal id.
			if (apiEntity.TaxCode == null)
			{
				huxleyAggregate.TaxCodeId = null;
			}
			else
			{
				var taxLookup = new TaxCodeLookup(accountRightCompanyFile);
				ITaxCode taxCode = taxLookup.GetTaxCode<Account>(apiEntity.TaxCode.UID, a => a.TaxCode.UID);
				huxleyAggregate.TaxCodeId = taxCode.Id;
			}
			
			// A null BankingDetails removes any existing banking details; otherwise the existing
			// details are updated, or new ones are created first if there are none.
			if (apiEntity.BankingDetails == null)
			{
				huxleyAggregate.BankingDetails = null;
			}
			else
			{
				if (huxleyAggregate.BankingDetails == null)
				{
                    huxleyAggregate.BankingDetails = accountService.GetNewAccountBankDetail();
				}


				string accountNumberToUse;
				// Any region other than Australia or New Zealand throws NotImplementedException,
				// so banking details cannot be saved for other company files.
				switch (accountRightCompanyFile.CompanyFile.ProductProfile.ComplianceRegion)
				{
					case ComplianceRegion.Australia:
						huxleyAggregate.BankingDetails.BankDetails.BankNumber = apiEntity.BankingDetails.BSBNumber;
						// The format check runs only when an account number is given; a null
						// number passes through unchecked.
						if (apiEntity.BankingDetails.BankAccountNumber != null) apiEntity.BankingDetails.BankAccountNumber.ValidateBankAccountFormatAustralia<BankingDetails>(a => a.BankAccountNumber);
						accountNumberToUse = apiEntity.BankingDetails.BankAccountNumber;
							
						break;
					case ComplianceRegion.NewZealand:
						// For New Zealand the account number is taken from the banking details,
						// BankNumber is cleared, and the statement code and reference go into
						// Detail2 and Detail3.
						accountNumberToUse = apiEntity.BankingDetails.ExtractBankAccountNumberNZ();
						huxleyAggregate.BankingDetails.BankDetails.BankNumber = null;
						huxleyAggregate.BankingDetails.BankDetails.Detail2 = apiEntity.BankingDetails.StatementCode;
						huxleyAggregate.BankingDetails.BankDetails.Detail3 = apiEntity.BankingDetails.StatementReference;
						break;
					default:
						throw new NotImplementedException();
				}
				
				huxleyAggregate.BankingDetails.BankCode = apiEntity.BankingDetails.BankCode;
				huxleyAggregate.BankingDetails.CompanyTradingName = apiEntity.BankingDetails.CompanyTradingName;
				huxleyAggregate.BankingDetails.CreateBankFile = apiEntity.BankingDetails.CreateBankFiles;
				huxleyAggregate.BankingDetails.DirectEntryUserId = apiEntity.BankingDetails.DirectEntryUserId;
				huxleyAggregate.BankingDetails.IncludeSelfBalancingTransaction = apiEntity.BankingDetails.IncludeSelfBalancingTransaction;

				huxleyAggregate.BankingDetails.BankDetails.AccountName = apiEntity.BankingDetails.BankAccountName;
				// CreateBankFiles decides which field holds the number: with it true,
				// ABAAccountNumber gets the number and AccountNumber is empty, and with it false
				// the reverse. For example, an account number "12345678" lands in ABAAccountNumber
				// when bank files are created.
				huxleyAggregate.BankingDetails.BankDetails.AccountNumber = apiEntity.BankingDetails.CreateBankFiles ?  string.Empty : accountNumberToUse;
				huxleyAggregate.BankingDetails.BankDetails.ABAAccountNumber = apiEntity.BankingDetails.CreateBankFiles? accountNumberToUse : string.Empty;
				huxleyAggregate.BankingDetails.BankDetails.Detail1 = apiEntity.BankingDetails.StatementParticulars;
			}
            
            return huxleyAggregate;
        }

	    /// <summary>
	    /// The cast throws InvalidCastException if the aggregate does not implement ISAPIAccount.
	    /// </summary>
	    protected override Guid? GetUidFromAggregate(IAccount huxleyAggregate)
	    {
		    return ((ISAPIAccount)huxleyAggregate).UID;
	    }

	    /// <summary>
	    /// Returns null when no parent is given, and also when the parent UID cannot be resolved,
	    /// so an unknown parent clears ParentAccountId instead of raising an error here.
	    /// </summary>
	    private int? GetParentAccountId(Account apiEntity, IAccountService accountService, ApiCompanyFile accountRightCompanyFile)
	    {
		    if (apiEntity?.ParentAccount == null)
		    {
			    return null;
		    }

		    var accountLookup = this.CommandContext.SurrogateKeyHelper.GetAccountLookup(accountRightCompanyFile, apiEntity.ParentAccount.UID);

		    if (accountLookup == null)
		    {
			    return null;
		    }

		    return accountLookup.Id;
	    }

        /// <summary>
        /// Blank or whitespace-only values fail, not only null.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateDisplayId(string displayId)
        {
            if (string.IsNullOrWhiteSpace(displayId)) 
                yield return new ValidationResult(ValidationErrorCodes.MissingField, "Display Id", Severity.Error, "Display Id is required.");
        }

        /// <summary>
        /// Fails only when DisplayID is null and Number is exactly -1; an empty DisplayID or a null
        /// Number does not produce this result.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateDisplayIdOrAccountNumberMandatory(string displayId, int? accountNumber)
        {
            if (displayId == null && accountNumber == -1)
                yield return new ValidationResult(ValidationErrorCodes.MissingField, "Number or DisplayID", Severity.Error, "Number or DisplayID is required.");
        }

        private IEnumerable<ValidationResult> ValidateType(AccountType type)
        {
            if (type == AccountType.NotSet)
                yield return new ValidationResult(ValidationErrorCodes.MissingField, "Type", Severity.Error, "Type is required.");
        }

		/// <summary>
		/// Reads the company preferences on each call.
		/// </summary>
		private bool UseAlphaAccountIdentifier(ApiCompanyFile apiCompanyFile)
		{
			var preferences = CompanyFileHelper.GetPreferences(apiCompanyFile);

			return preferences.UseAlphaAccountIdentifier;
		}

		/// <summary>
		/// Maps the known Huxley codes to API error codes and JSON paths, most of them pointing at
		/// ParentAccount.UID; any other code falls through to the base translation.
		/// </summary>
		public override ValidationResult TranslateHuxleyValidation(IValidationResult result, Account entity)
		{
			switch (result.Code)
			{
				case ValidationCodes.AssociatedArLiveAccountNotFound:
					return new ValidationResult(ValidationErrorCodes.MissingField, JSonPath.PathFor<Account, Guid>(account => account.ParentAccount.UID));
				case ValidationCodes.ParentAccountNotFound:
					return new ValidationResult(ValidationErrorCodes.ParentAccountHasChildWithSameNumber, JSonPath.PathFor<Account, Guid>(account => account.ParentAccount.UID));
				case ValidationCodes.InvalidParentAccount:
					return new ValidationResult(ValidationErrorCodes.ParentAccountInUseByTransaction, JSonPath.PathFor<Account, Guid>(account => account.ParentAccount.UID));
				case ValidationCodes.AccountWithSameNumberAlreadyExist:
					return new ValidationResult(ValidationErrorCodes.AccountNumberAlreadyExists, JSonPath.PathFor<Account, Guid>(account => account.ParentAccount.UID));
				case ValidationCodes.ParentAccountCannotBeHeaderAcount:
					return new ValidationResult(ValidationErrorCodes.ParentAccountCannotBeHeader, JSonPath.PathFor<Account, bool>(account => account.IsHeader));		
			}

			return base.TranslateHuxleyValidation(result, entity);
		}
	}
}
