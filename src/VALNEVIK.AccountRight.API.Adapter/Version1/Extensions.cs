using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using System;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal static class Extensions
    {
        /// <summary>
        /// Creates a new BankingDetails instance from the account bank detail entity
        /// </summary>
        public static BankingDetails GetNewBankingDetails(this AccountBankDetailEntity abde, Common.ApiCompanyFile accountRightCompanyFile)
        {
            var bd = new BankingDetails
            {
                BankCode = abde.BankCode,
                CompanyTradingName = abde.CompanyTradingName,
                CreateBankFile = abde.CreateBankFile,
                DirectEntryUserId = abde.DirectEntryUserId,
                IncludeSelfBalancingTransaction = abde.IncludeSelfBalancingTransaction,
                BankAccountName = abde.BankingDetail.AccountName,
                BankAccountNumber = GetBankAccountNumber(accountRightCompanyFile, abde),
                StatementParticulars = abde.BankingDetail.Detail1,
                StatementCode = abde.BankingDetail.Detail2,
                StatementReference = abde.BankingDetail.Detail3,
            };
            return bd;
        }

        private static string GetBankAccountNumber(Common.ApiCompanyFile accountRightCompanyFile, AccountBankDetailEntity abde)
        {
            // Only AU and NZ company files are handled; any other compliance region throws
            // NotImplementedException, so GetNewBankingDetails fails for them.
            switch (accountRightCompanyFile.CompanyFile.ProductProfile.ComplianceRegion) 
            {
                case ComplianceRegion.AU:
                    return abde.ToBankAccountNumberAU();

                case ComplianceRegion.NZ:
                    return abde.ToBankAccountNumberNZ();

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the account id surrogate key for the current account entity
        /// </summary>
        /// <param name="accountEntity">The account entity.</param>
        public static string ToAccountId(this AccountEntity accountEntity)
        {
            // The account number is zero-padded to four digits, so AcctType 1 and AccountNumber 23
            // give "1-0023". SplitAccountSurrogateKey reverses this format.
            return accountEntity.Maybe(
                a => string.Format("{0}-{1:D4}", a.AcctType, a.AccountNumber),
                (string)null);
        }

        /// <summary>
        /// Gets the account id surrogate key for the current account entity
        /// </summary>
        /// <param name="accountEntity">The account entity.</param>
        public static string ToAccountId(this Huxley.API.Entities.IAccount accountEntity)
        {
            return accountEntity.Maybe(
                a => string.Format("{0}-{1:D4}", (int)a.AccountType, a.AccountNumber),
                (string)null);
        }

        /// <summary>
        /// Extracts the BSB number from the banking details.
        /// </summary>
        /// <param name="bankingDetails">The banking details.</param>
        public static string ExtractBSBNumberAustralia(this BankingDetails bankingDetails)
        {
            if (string.IsNullOrWhiteSpace(bankingDetails.BankAccountNumber))
            {
                return null;
            }

            var splitValues = bankingDetails.BankAccountNumber.Split('-');
            // This expects at least three dash-separated parts, as in "123-456-7890" giving
            // "123-456". A value with no dash throws IndexOutOfRangeException.
            return string.Format("{0}-{1}", splitValues[0], splitValues[1]);
        }

        /// <summary>
        /// Extracts the bank number from the banking details.
        /// </summary>
        /// <param name="bankingDetails">The banking details.</param>
        public static string ExtractBankNumberAustralia(this BankingDetails bankingDetails)
        {
            if (string.IsNullOrWhiteSpace(bankingDetails.BankAccountNumber))
            {
                return null;
            }

            var splitValues = bankingDetails.BankAccountNumber.Split('-');
            // Only the third part is returned, so anything after a further dash is dropped. A
            // value with fewer than three parts throws IndexOutOfRangeException.
            return splitValues[2];
        }

        /// <summary>
        /// Extracts the bank account number from the banking details.
        /// </summary>
        /// <param name="bankingDetails">The banking details.</param>
        public static string ExtractBankAccountNumberNZ(this BankingDetails bankingDetails)
        {
            if (string.IsNullOrWhiteSpace(bankingDetails.BankAccountNumber))
            {
                return null;
            }

            return bankingDetails.BankAccountNumber;
        }

        public static string ToBankAccountNumberNZ(this AccountBankDetailEntity abde)
        {
            return abde.BankingDetail.AccountNumber;
        }

        public static string ToBankAccountNumberAU(this AccountBankDetailEntity abde)
        {
            if (string.IsNullOrWhiteSpace(abde.BankingDetail.BankNumber) != true)
            {
                // The AU value is the bank number, a dash, then the account number. When a bank
                // file is created, the ABA account number is used instead of the plain one. For
                // example, bank number "123-456" and account "7890" give "123-456-7890", which the
                // ExtractBSBNumberAustralia and ExtractBankNumberAustralia methods split apart
                // again.
                return string.Format("{0}-{1}", abde.BankingDetail.BankNumber, abde.CreateBankFile ? abde.BankingDetail.AbaaccountNumber : abde.BankingDetail.AccountNumber);
            }

            // With no bank number there is no AU account number, and the Extract methods then also
            // return null.
            return null;
        }

        /// <summary>
        /// Extracts the account type from the account Id.
        /// </summary>
        /// <param name="accountId">The account Id.</param>
        public static AccountType ExtractAccountType(this string accountId)
        {
            var splitValues = accountId.SplitAccountSurrogateKey();
            return splitValues.Item1;
        }

        /// <summary>
        /// Splits the account surrogate key.
        /// </summary>
        /// <param name="accountId">The account Id.</param>
        public static Tuple<AccountType, int> SplitAccountSurrogateKey(this string accountId)
        {
            // Both parts must be integers, so int.Parse throws FormatException for anything else,
            // including "x-xxxx". For example, "1-0023" yields account type 1 and number 23.
            var splitValues = accountId.Split('-');
            var accType = (AccountType)int.Parse(splitValues[0]);
            var acctNum = int.Parse(splitValues[1]);

            return new Tuple<AccountType, int>(accType, acctNum);
        }

        /// <summary>
        /// Extracts the account number from the account Id.
        /// </summary>
        /// <param name="accountId">The account Id.</param>
        public static int ExtractAccountNumber(this string accountId)
        {
            var splitValues = accountId.SplitAccountSurrogateKey();
            return splitValues.Item2;
        }

        private static decimal GetTaxAmount(TaxTransactionEntity taxTransactionEntity)
        {
            return taxTransactionEntity.Maybe(
                a => a.TaxTransactionComponents,
                null)
                .Maybe(
                     a => a.Where(__ => !(__.TaxCode.PayedBehaviour == 4)).Sum(__ => __.TaxCode.TaxCodeType == 7 ? -1 * __.Amount : __.Amount),
                     decimal.Zero);
        }

        /// <summary>
        /// Converts a business event line to a general journal line.
        /// </summary>
        /// <param name="businessEventLine">The business event line.</param>
        public static GeneralJournalLine ToGeneralJournalLine(this BusinessEventLineEntity businessEventLine)
        {
            // A missing flag or amount falls back to a debit of zero rather than failing.
            var isCredit = businessEventLine.Maybe(a => a.IsCredit).GetValueOrDefault(false);
            var amount = businessEventLine.Maybe(a => a.Amount).GetValueOrDefault(0);

            var account = businessEventLine.Maybe(a => a.Account, null);
            var taxTransactionEntity = businessEventLine.Maybe(a => a.TaxTransaction, null);

            return new GeneralJournalLine
            {
                RowId = businessEventLine.RecordId,
                RowVersion = businessEventLine.ChangeCtr.ToLong(),
                AccountId = ToAccountId(account),
                AccountName = account.Maybe(a => a.AccountName),
                Amount = amount,
                IsCredit = isCredit,
                JobId = businessEventLine.Maybe(a => a.Job, null).Maybe(a => a.Identifier),
                Memo = businessEventLine.Description,
                TaxCodeId = taxTransactionEntity.Maybe(a => a.TaxCode).Maybe(a => a.Code),
                TaxAmount = GetTaxAmount(taxTransactionEntity)
            };
        }

        /// <summary>
        /// Converts a journal line to a GJ entry line.
        /// </summary>
        /// <param name="line">The line.</param>
        public static JournalTransactionLine ToJournalTransactionLine(this JournalLineEntity line)
        {
            return new JournalTransactionLine
            {
                AccountId = line.Maybe(a => a.Account, null).Maybe(a => a.ToAccountId(), "x-xxxx"),
                AccountType = (AccountType)line.Maybe(a => a.Account, null).Maybe(a => a.AcctType),
                SubAccountType = (SubAccountType)line.Maybe(a => a.Account, null).Maybe(a => a.SubAcctType),
                Amount = line.Maybe(a => a.Amount),
                IsCredit = line.IsCredit,
                JobId = line.Maybe(a => a.Job, null).Maybe(a => a.Identifier),
                LineDescription = line.Description
            };
        }
    }
}
