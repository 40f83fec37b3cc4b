// Stand-in for Huxley's account service. Rows written per account:
//   Account           {RecordId, Uid, ChangeCtr, LastModified, AcctType, SubAcctType, AccountNumber, Identifier, AccountName,
//                      AccountDescription, IsHeader, IsVisible, ConversionOpeningBalance, TaxCodeRecordId, ParentPtr, ChartLevel}
//   AccountBalance    {RecordId, AccountRecordId, CurrentBalance}   (one; a change of opening balance moves the current balance)
//   AccountBankDetail {RecordId, ChangeCtr, AccountRecordId, BankingDetailRecordId, BankCode, CompanyTradingName, CreateBankFile,
//                      DirectEntryUserId, IncludeSelfBalancingTransaction}              (when the account has bank details)
//   BankingDetail     {RecordId, ChangeCtr, AccountName, AccountNumber, AbaaccountNumber, BankNumber, Detail1, Detail2, Detail3}
// The parent of a new account (or one whose type or number changed) is the header account of the same type with the
// nearest lower number; its level is one below the parent's (1 without a parent). When the company file uses
// alphanumeric account identifiers (CompanyPreference.UseAlphaAccountIdentifier), the identifier is free text (AccountNumber
// 0), the type comes from the detailed type, and the parent is the one the account names (ParentAccountId).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class AccountService : BusinessObjectService<IAccount, AccountObject>, IAccountService
    {
        private const int MaxAccountNameLength = 30;

        private const int MaxIdentifierLength = 15;

        public AccountService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Account";

        protected override string ObjectName => "account";

        public override IAccount GetNewItem() => new AccountObject();

        public IAccountBankDetail GetNewAccountBankDetail() => new AccountBankDetailObject();

        protected override AccountObject Load(JObject row)
        {
            var account = Identify(new AccountObject(), row);
            account.AccountType = (AccountType)(row.GetInt("AcctType") ?? 0);
            account.AccountNumber = row.GetInt("AccountNumber") ?? 0;
            account.Load(row.GetString("Identifier"), row.GetInt("SubAcctType") ?? 0);
            account.ParentAccountId = row.GetInt("ParentPtr");
            account.AccountName = row.GetString("AccountName");
            account.AccountDescription = row.GetString("AccountDescription");
            account.IsHeader = row.GetBool("IsHeader");
            account.IsVisible = row.GetBool("IsVisible", true);
            account.OpeningBalance.Value = row.GetDecimal("ConversionOpeningBalance");
            account.TaxCodeId = row.GetInt("TaxCodeRecordId");

            var bankDetailRow = Rows.Where(Store, "AccountBankDetail", "AccountRecordId", account.Id).FirstOrDefault();
            if (bankDetailRow != null)
            {
                var bankDetail = new AccountBankDetailObject
                {
                    BankCode = bankDetailRow.GetString("BankCode"),
                    CompanyTradingName = bankDetailRow.GetString("CompanyTradingName"),
                    CreateBankFile = bankDetailRow.GetBool("CreateBankFile"),
                    DirectEntryUserId = bankDetailRow.GetString("DirectEntryUserId"),
                    IncludeSelfBalancingTransaction = bankDetailRow.GetBool("IncludeSelfBalancingTransaction")
                };
                var bankingRow = Rows.ById(Store, "BankingDetail", bankDetailRow.GetInt("BankingDetailRecordId"));
                if (bankingRow != null)
                {
                    var details = bankDetail.BankDetails;
                    details.AccountName = bankingRow.GetString("AccountName");
                    details.AccountNumber = bankingRow.GetString("AccountNumber");
                    details.ABAAccountNumber = bankingRow.GetString("AbaaccountNumber");
                    details.BankNumber = bankingRow.GetString("BankNumber");
                    details.Detail1 = bankingRow.GetString("Detail1");
                    details.Detail2 = bankingRow.GetString("Detail2");
                    details.Detail3 = bankingRow.GetString("Detail3");
                }
                account.BankingDetails = bankDetail;
            }
            return account;
        }

        protected override void Validate(AccountObject account, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(account.AccountName, nameof(IAccount.AccountName));
            errors.MaxLength(account.AccountName, MaxAccountNameLength, nameof(IAccount.AccountName));
            if (!Enum.IsDefined(typeof(AccountType), account.AccountType))
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IAccount.AccountType), $"{(int)account.AccountType} is not an account type.");
            else if (account.SubTypeAssigned && account.SubType.Classification is AccountType classification && classification != account.AccountType)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IAccount.SubType), $"An account of type {account.SubType} is not of the classification {account.AccountType}.");

            if (UseAlphaAccountIdentifier)
            {
                errors.Required(account.Identifier, nameof(IAccount.Identifier));
                errors.MaxLength(account.Identifier, MaxIdentifierLength, nameof(IAccount.Identifier));
                if (!string.IsNullOrWhiteSpace(account.Identifier)
                    && ObjectRows.Any(r => r.GetInt("RecordId") != account.Id && string.Equals(IdentifierOf(r), account.Identifier.Trim(), StringComparison.OrdinalIgnoreCase)))
                    errors.Add(ValidationCodes.AccountWithSameNumberAlreadyExist, nameof(IAccount.Identifier), $"Another account has the id {account.Identifier}.");
                if (account.ParentAccountId is int parentId)
                {
                    var parent = Rows.ById(Store, "Account", parentId);
                    if (parent == null)
                        errors.Add(ValidationCodes.ParentAccountNotFound, nameof(IAccount.ParentAccountId), $"There is no account {parentId}.");
                    else if (parentId == account.Id || !parent.GetBool("IsHeader") || parent.GetInt("AcctType") != (int)account.AccountType)
                        errors.Add(ValidationCodes.InvalidParentAccount, nameof(IAccount.ParentAccountId), "The parent account must be another header account of the same type.");
                }
            }
            else if (!AccountObject.IsNumberedIdentifier(account.Identifier))
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IAccount.Identifier), $"The account id {account.Identifier} is not of the form type-number (e.g. 1-1100).");
            else if (account.AccountNumber < 1 || account.AccountNumber > 9999)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IAccount.AccountNumber), "The account number must be between 1 and 9999.");
            else if (ObjectRows.Any(r => r.GetInt("RecordId") != account.Id && r.GetInt("AcctType") == (int)account.AccountType && r.GetInt("AccountNumber") == account.AccountNumber))
                errors.Add(ValidationCodes.AccountWithSameNumberAlreadyExist, nameof(IAccount.AccountNumber), $"Another account has the number {(int)account.AccountType}-{account.AccountNumber:D4}.");
            if (account.TaxCodeId != null && Rows.ById(Store, "TaxCode", account.TaxCodeId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IAccount.TaxCodeId), $"There is no tax code {account.TaxCodeId}.");
            if (existingRow != null && !account.IsHeader && existingRow.GetBool("IsHeader")
                && Rows.IsReferenced(Store, "Account", "ParentPtr", account.Id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IAccount.IsHeader), "The header account has accounts under it.");
        }

        protected override void Write(AccountObject account, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            var alpha = UseAlphaAccountIdentifier;
            var moved = isNew || row.GetInt("AcctType") != (int)account.AccountType || row.GetInt("AccountNumber") != account.AccountNumber;
            var openingBalanceChange = account.OpeningBalance.Value - row.GetDecimal("ConversionOpeningBalance");

            row.Set("AcctType", (int)account.AccountType);
            row.Set("AccountNumber", alpha ? 0 : account.AccountNumber);
            row.Set("Identifier", account.Identifier.Trim());
            // A detailed type of another classification (the type changed through the number) is no longer known: 0.
            var subTypeFits = account.SubType.Classification == null || account.SubType.Classification == account.AccountType;
            row.Set("SubAcctType", subTypeFits ? account.SubType.Value : 0);
            row.Set("AccountName", account.AccountName);
            row.Set("AccountDescription", account.AccountDescription);
            row.Set("IsHeader", account.IsHeader);
            row.Set("IsVisible", account.IsVisible);
            row.Set("ConversionOpeningBalance", account.OpeningBalance.Value);
            row.Set("TaxCodeRecordId", account.TaxCodeId);

            if (alpha)
            {
                var parent = Rows.ById(Store, "Account", account.ParentAccountId);
                row.Set("ParentPtr", parent?.GetInt("RecordId"));
                row.Set("ChartLevel", parent == null ? 1 : (parent.GetInt("ChartLevel") ?? 1) + 1);
            }
            else if (moved)
            {
                var parent = ObjectRows
                    .Where(r => r.GetInt("RecordId") != id && r.GetBool("IsHeader") && r.GetInt("AcctType") == (int)account.AccountType
                                && r.GetInt("AccountNumber") < account.AccountNumber)
                    .OrderByDescending(r => r.GetInt("AccountNumber"))
                    .FirstOrDefault();
                row.Set("ParentPtr", parent?.GetInt("RecordId"));
                row.Set("ChartLevel", parent == null ? 1 : (parent.GetInt("ChartLevel") ?? 1) + 1);
            }

            var balance = Rows.Where(Store, "AccountBalance", "AccountRecordId", id).FirstOrDefault();
            if (balance == null)
            {
                balance = Rows.New(Store, "AccountBalance", false);
                balance.Set("AccountRecordId", id);
                balance.Set("CurrentBalance", account.OpeningBalance.Value);
            }
            else if (openingBalanceChange != 0m)
            {
                balance.Set("CurrentBalance", balance.GetDecimal("CurrentBalance") + openingBalanceChange);
            }

            WriteBankDetails(account.BankingDetails, id);
        }

        /// <summary>The company file identifies accounts by free text (CompanyPreference.UseAlphaAccountIdentifier).</summary>
        private bool UseAlphaAccountIdentifier => Store.Rows("CompanyPreference").FirstOrDefault()?.GetBool("UseAlphaAccountIdentifier") ?? false;

        /// <summary>The identifier of an account row; a row without one is "type-number".</summary>
        private static string IdentifierOf(JObject row)
            => row.GetString("Identifier") ?? $"{row.GetInt("AcctType") ?? 0}-{(row.GetInt("AccountNumber") ?? 0):D4}";

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            var id = row.GetInt("RecordId").Value;
            if (Rows.IsReferenced(Store, "Account", "ParentPtr", id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IAccount.AccountNumber), "The header account has accounts under it.");
            var inUse = Rows.IsReferenced(Store, "BusinessEventLine", "AccountId", id)
                        || Rows.IsReferenced(Store, "JournalLine", "AccountRecordId", id)
                        || Rows.IsReferenced(Store, "CompanyDefaultAccount", "AccountRecordId", id)
                        || Rows.IsReferenced(Store, "TaxCodeCollectedAccount", "AccountRecordId", id)
                        || Rows.IsReferenced(Store, "TaxCodePaidAccount", "AccountRecordId", id)
                        || Rows.IsReferenced(Store, "CustomerSellingDetail", "IncomeAccountId", id)
                        || Rows.IsReferenced(Store, "SupplierBuyingDetail", "ExpenseAccountId", id)
                        || Rows.IsReferenced(Store, "EmployeePayrollDetail", "WagesExpenseAccountId", id);
            if (inUse)
                errors.Add(ValidationCodes.RecordInUse, nameof(IAccount.AccountNumber), "The account is used by transactions, linked accounts, tax codes or cards.");
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            Rows.DeleteWhere(Store, "AccountBalance", "AccountRecordId", id);
            Rows.DeleteWhere(Store, "AccountRegister", "AccountId", id);
            WriteBankDetails(null, id);
        }

        private void WriteBankDetails(IAccountBankDetail bankDetail, int accountId)
        {
            var bankDetailRow = Rows.Where(Store, "AccountBankDetail", "AccountRecordId", accountId).FirstOrDefault();
            var bankingRow = bankDetailRow == null ? null : Rows.ById(Store, "BankingDetail", bankDetailRow.GetInt("BankingDetailRecordId"));
            if (bankDetail == null)
            {
                if (bankingRow != null)
                    Store.Delete("BankingDetail", bankingRow);
                if (bankDetailRow != null)
                    Store.Delete("AccountBankDetail", bankDetailRow);
                return;
            }

            if (bankDetailRow == null)
            {
                bankDetailRow = Rows.New(Store, "AccountBankDetail");
                bankDetailRow.Set("AccountRecordId", accountId);
            }
            else
            {
                bankDetailRow.Set("ChangeCtr", ChangeCounters.Next());
            }
            if (bankingRow == null)
            {
                bankingRow = Rows.New(Store, "BankingDetail");
                bankDetailRow.Set("BankingDetailRecordId", bankingRow.GetInt("RecordId"));
            }
            else
            {
                bankingRow.Set("ChangeCtr", ChangeCounters.Next());
            }

            bankDetailRow.Set("BankCode", bankDetail.BankCode);
            bankDetailRow.Set("CompanyTradingName", bankDetail.CompanyTradingName);
            bankDetailRow.Set("CreateBankFile", bankDetail.CreateBankFile);
            bankDetailRow.Set("DirectEntryUserId", bankDetail.DirectEntryUserId);
            bankDetailRow.Set("IncludeSelfBalancingTransaction", bankDetail.IncludeSelfBalancingTransaction);

            var details = bankDetail.BankDetails;
            bankingRow.Set("AccountName", details.AccountName);
            bankingRow.Set("AccountNumber", details.AccountNumber);
            bankingRow.Set("AbaaccountNumber", details.ABAAccountNumber);
            bankingRow.Set("BankNumber", details.BankNumber);
            bankingRow.Set("Detail1", details.Detail1);
            bankingRow.Set("Detail2", details.Detail2);
            bankingRow.Set("Detail3", details.Detail3);
        }
    }
}
