/*
 * Builds a bank reconciliation report for one account as of a date, taken from the request URL's
 * asOfDate and accountUID query parameters. GetEntities validates both values, maps the account
 * Guid to its internal id through the surrogate-key helper, and fetches reconciliation rows from
 * the banking reports service. MapRptReconciliation then groups those rows by reconcile type,
 * totals them and formats every amount as text. The result holds at most one report, and no rows
 * give an empty sequence. Single-entity lookup is not offered: the primary-key query throws and
 * the single-entity predicate is null.
 */
using System.Collections.Generic;
using System.Net.Http;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Banking;
using System.Linq;
using System.Collections.Specialized;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BankReconciliationReportQueryHelper : QueryHelperEx<BankReconciliationReport>
    {
        private readonly IBankReconciliationReportValidator _bankReconciliationReportValidator;
        private readonly ISurrogateKeyHelper _surrogateKeyHelper;

        public BankReconciliationReportQueryHelper(IApiRequestLogWriter requestLogWriter,
            IBankReconciliationReportValidator bankReconciliationReportValidator,
            ISurrogateKeyHelper surrogateKeyHelper)
            : base(requestLogWriter)
        {
            _bankReconciliationReportValidator = bankReconciliationReportValidator;
            _surrogateKeyHelper = surrogateKeyHelper;
        }

        /// <summary>
        /// Present only to satisfy the base class; any call throws.
        /// </summary>
        [ExcludeFromCoverage("Forced to implement")]
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning null means no single-entity filter is supplied.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return null;
        }

        protected override IEnumerable<BankReconciliationReport> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // Without an original request URI an empty collection is used, so both parameters read
            // as null and are left to the validator.
            var queryEntities = ApiRequestContext.OriginalRequestUri.Maybe(x => x.ParseQueryString(), new NameValueCollection());

            var asOfDate = queryEntities["asOfDate"];
            var accountUid = queryEntities["accountUID"];

            // ToArray evaluates the validator once, so the results that are checked are the same
            // ones that get thrown.
            var validationResults = _bankReconciliationReportValidator.ValidateQueryParameters(asOfDate, accountUid).ToArray();
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            // Returns null when accountUid is empty; a Guid not found in the company file throws a
            // validation error inside this call.
            var accountId = GetAccountIdFromGuid(apiCompanyFile, accountUid);

            var account = new List<int>();
            account.Add(Convert.ToInt32(accountId));

            var reconcillationData = apiCompanyFile.CreateService<IPresentationBankingReportsService>().GetReconciliation(account, Convert.ToDateTime(asOfDate), false).ToList();
            ICompany company = apiCompanyFile.CompanyFile.Company;
            return MapRptReconciliation(reconcillationData, company);
        }

        private IEnumerable<BankReconciliationReport> MapRptReconciliation(IEnumerable<IRptReconciliation> rptReconciliation, ICompany iCompany)
        {
            // Materialised once because the rows are enumerated several times below.
            var rptReconcillation = rptReconciliation.ToList();

            //account part
            var account = rptReconcillation.FirstOrDefault();

            // The first row supplies the account-level header fields, since every row carries
            // them.
            if(account == null)
            {
                return Enumerable.Empty<BankReconciliationReport>();
            }

            // Accounts whose number prefix is 1, 5, 6 or 9 get add/deduct wording and signs;
            // others get the reverse. Example: balance 1000, withdrawal total 200, deposit total
            // 50 gives subtotal 1200 and expected 1150 for prefix 1, but 800 and 850 otherwise.
            List<short> accountNumPrefixForDescBalance = new List<short>
            {
                    1, 5, 6, 9
            };

            //calcuate Balance totals
            var balanceTotal = rptReconcillation.Sum(z => z.GroupAmount);
            // Rows are picked by comparing enum names as text. These two totals feed
            // FooterLine1Amount and FooterLine2Amount and the footer arithmetic.
            var groupWithdrawalTotal = rptReconcillation.Where(z => z.ReconcileType.ToString() == ReconcilationReportDataType.ChequeDeposit.ToString()).Sum(z => Convert.ToDecimal(z.Withdraw));
            var groupDepositTotal = rptReconcillation.Where(z => z.ReconcileType.ToString() == ReconcilationReportDataType.ChequeWithdrawal.ToString()).Sum(z => Convert.ToDecimal(z.Deposit));

            //load AccountGroup
            var accountGroup = rptReconcillation.GroupBy(z => z.ReconcileType).ToList().Select(g =>
            {
                var group = new BankReconciliationAccountGroup();
                // Puts a space before each capital letter of the enum name and trims the leading
                // one, e.g. ChequeDeposit becomes "Cheque Deposit".
                group.GroupName = string.Concat(((ReconcilationReportDataType)g.Key).ToString().Select(x => char.IsUpper(x) ? " " + x : x.ToString())).TrimStart(' ');
                // The formatter returns a single space for null or zero. Group totals replace that
                // with "$0.00", while detail rows keep the blank.
                group.TotalDeposit = ConvertToCurrencyWithCommas(g.Sum(v => v.Deposit)) != " " ? ConvertToCurrencyWithCommas(g.Sum(v => v.Deposit)) : "$0.00";
                group.TotalWithdrawal = ConvertToCurrencyWithCommas(g.Sum(v => v.Withdraw)) != " " ? ConvertToCurrencyWithCommas(g.Sum(v => v.Withdraw)) : "$0.00";

                // Dates are cut at the first space, keeping the date part of the current culture's
                // text. Rows are then sorted by parsing that text back to a date, then by IDNo.
                group.BankReconciliationAccountDetailList = g.Select(v => new BankReconciliationAccountDetail
                {
                    IDNo = v.Identifier,
                    DateOccurred = v.DateOccurred.ToString().Split(' ').FirstOrDefault(),
                    MemoOrPayee = v.MemoOrPayee,
                    Deposit = ConvertToCurrencyWithCommas(v.Deposit),
                    Withdraw = ConvertToCurrencyWithCommas(v.Withdraw)
                })
                .OrderBy(b => Convert.ToDateTime(b.DateOccurred))
                .ThenBy(b => b.IDNo)
                .ToList();

                return group;

            }).OrderBy(b => b.GroupName).ToList();

            // Line breaks in the address become HTML breaks, and a null or empty address becomes
            // an empty string.
            var bankReport = new BankReconciliationReport
            {
                CompanyName = iCompany.CompanyName,
                Address = iCompany.Address.IsNullOrEmpty() ? "" : iCompany.Address.Replace("\r\n", "<br/>"),
                Account = account.AccountIdentifier + "    " + account.AcountName,
                BankStatementDate = account.BankStatementDate.ToString().Split(' ').FirstOrDefault(),
                LastReconciledDate = account.LastReconciledDate.ToString().Split(' ').FirstOrDefault(),
                LastReconciledBalance = ConvertToCurrencyWithCommas(account.OpeningBalance),
                BalanceOnBankStatementDate = ConvertToCurrencyWithCommas(balanceTotal),
                FooterLine1 = accountNumPrefixForDescBalance.Contains(account.AccountNumberPrefix) ? "Add: Outstanding Cheques:" : "Subtract: Outstanding Charges:",
                FooterLine1Amount = ConvertToCurrencyWithCommas(groupWithdrawalTotal),
                FooterSubTotal = accountNumPrefixForDescBalance.Contains(account.AccountNumberPrefix) ? ConvertToCurrencyWithCommas(balanceTotal + (groupWithdrawalTotal)) : ConvertToCurrencyWithCommas(balanceTotal - (groupWithdrawalTotal)),
                FooterLine2 = accountNumPrefixForDescBalance.Contains(account.AccountNumberPrefix) ? "Deduct: Outstanding Deposits:" : "Add: Outstanding Payment:",
                FooterLine2Amount = ConvertToCurrencyWithCommas(groupDepositTotal),
                ExpectedBalanceOnStatement = accountNumPrefixForDescBalance.Contains(account.AccountNumberPrefix) ? ConvertToCurrencyWithCommas((balanceTotal + groupWithdrawalTotal) - groupDepositTotal) : ConvertToCurrencyWithCommas((balanceTotal - groupWithdrawalTotal) + groupDepositTotal),
                BankReconciliationAccountGroupList = accountGroup
            };

            // Wraps the single report to match the base class's sequence return type.
            return (new List<BankReconciliationReport>()
            {
                bankReport
            }).AsEnumerable();
        }
    
        /// <summary>
        /// Rounds to two places before every test: -1234.567 gives "-$1,234.57", while 0.004 rounds
        /// to zero and, like null, gives a single space.
        /// </summary>
        private string ConvertToCurrencyWithCommas(decimal? amount)
        {          
            return (amount == null || Decimal.Round((decimal)amount, 2) == 0) ? " " : (Decimal.Round((decimal)amount, 2) < 0 ? "-$" : "$") + Math.Abs(Decimal.Round((decimal)amount, 2)).ToString("#,##0.00");
        }

        private int? GetAccountIdFromGuid(ApiCompanyFile apiCompanyFile, string accountGuidString)
        {
            // Stays null when no account Guid string is given.
            int? accountId = null;
            if (!string.IsNullOrEmpty(accountGuidString))
            {
                var accountGuid = Guid.Empty;
                // A string that fails to parse is not rejected here. The resulting Guid is looked
                // up like any other and left to the account validator.
                Guid.TryParse(accountGuidString, out accountGuid);
                var idAccountMap = _surrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile, new[] { accountGuid });

                //Check if AccountUid exists before mapping
                var accountValidationResult = _bankReconciliationReportValidator.ValidateAccountId(idAccountMap.ContainsKey(accountGuid) ? idAccountMap[accountGuid].Id : 0);

                // An unmapped Guid passes id 0 to ValidateAccountId, and a non-null result means
                // the account was rejected.
                if(accountValidationResult != null)
                {
                    throw new ValidationException(new[]
                    {
                        accountValidationResult
                    });
                }

                // Reached only after the validator has accepted the account id, so the map entry
                // is read directly.
                accountId = idAccountMap[accountGuid].Id;
            }
            return accountId;
        }
    }
}
