/*
 * Reads bank feed accounts for a company file and maps them to BankingAccount results with bank
 * details masked. A static constructor registers how the UID and Account.UID OData properties map
 * to database fields. GetEntities fetches the account links and feed rows in one adapter scope.
 * Each row is then joined to its account link, given the company's compliance region, and masked
 * according to whether it is a credit card.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BankAccountRepository : ReadableRepositoryEx<BankingAccount>
    {
        public BankAccountRepository(IApiRequestLogWriter requestLogWriter)
            : base(new BankAccountRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }

        internal partial class BankAccountRepositoryQueryHelperEx : QueryHelperEx<BankingAccount>
        {
            const string AliasAccount = "AliasAccount";
            const string AliasBank = "AliasBank";

            /// <summary>
            /// Runs once for the type before first use and writes into the shared PropertyMapCache
            /// of ODataQueryHelper&lt;BankingAccount&gt;, so OData filters on UID and Account.UID
            /// resolve to BankFeedAccountFields.Uid and to AccountFields.Uid under the AliasAccount
            /// alias.
            /// </summary>
            static BankAccountRepositoryQueryHelperEx()
            {
                ODataQueryHelper<BankingAccount>.PropertyMapCache[ODataQueryHelper<BankingAccount>.GetFullODataPropertyPathName<System.Guid>(i => i.UID)]
                    = new PropertyMapEntry(BankFeedAccountFields.Uid, false, false);
                ODataQueryHelper<BankingAccount>.PropertyMapCache[ODataQueryHelper<BankingAccount>.GetFullODataPropertyPathName<System.Guid>(i => i.Account.UID)]
                    = new PropertyMapEntry(AccountFields.Uid.SetObjectAlias(AliasAccount), false, false);
            }


            public BankAccountRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
            { }

            protected override IEnumerable<BankingAccount> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
            {
                Dictionary<int, AccountLink> accountLinks;
                List<BankFeedAccountDto> results;
                // Both fetches finish inside the using block; the mapping below runs on the
                // in-memory lists after the adapter is disposed.
                using (var apiAdapter = new ApiAdapter(apiCompanyFile))
                {
                    accountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
                    results = apiAdapter.FetchQuery<BankFeedAccountDto>(BankFeedAccountQuery(filterPredicate))
                        .ToList();
                }

                // The region is looked up once per call and copied into every result.
                var region = CompanyFileHelper.GetComplianceRegion(apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion);

                // Select is lazy, so this mapping runs only when the caller enumerates the result.
                return results.Select(x =>
                {
                    // A null AccountId looks up key 0, and an id missing from accountLinks throws
                    // KeyNotFoundException; FinancialInstitution falls back to the institution
                    // code when the name is null or empty.
                    var result = new BankingAccount
                    {
                        UID = x.UID,
                        RowVersion = x.ChangeCtr.ToLong(),
                        Account = accountLinks[x.AccountId.GetValueOrDefault()],
                        FinancialInstitution = string.IsNullOrEmpty(x.FinancialInstitutionName) ? x.FinancialInstitutionCode : x.FinancialInstitutionName,
                        BankLinkStatus = x.RegistrationStatus,
                        LastReconciledDate = x.LastReconcileDate,
                        ComplianceRegion = region
                    };

                    // Ordinary bank accounts have name, BSB and number replaced with asterisks;
                    // credit cards have only the card name masked and expose the stored account
                    // number as CardNumber.
                    if (!IsCreditCard(x.BankAccountType))
                    {
                        result.BankAccountName = "********";
                        result.BSB = "********";
                        result.BankAccountNumber = "********";
                    }
                    else
                    {
                        result.CardName = "********";
                        result.CardNumber = x.BankAccountNumber;
                    }

                    return result;
                });
            }

            /// <summary>
            /// True for the exact type "BMV" or for any type containing "credit card" in any letter
            /// case, e.g. "Business Credit Card".
            /// </summary>
            private bool IsCreditCard(string bankAccountType)
            {
                return (bankAccountType == "BMV") || bankAccountType.ToLower().Contains("credit card");
            }

            /// <summary>
            /// Single-record lookups match on the bank feed row's Uid.
            /// </summary>
            protected override IPredicate GetSingleEntityPredicate(System.Guid id)
            {
                return BankFeedAccountFields.Uid == id;
            }
        }

    /// <summary>
    /// Row shape filled by the bank feed query; ChangeCtr becomes RowVersion through ToLong, and
    /// AccountId is the key into the account-link dictionary.
    /// </summary>
    internal class BankFeedAccountDto
    {
        public int RecordId { get; set; }
        public System.Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }

        public int? AccountId { get; set; }

        public string FinancialInstitutionName { get; set; }
        public string FinancialInstitutionCode { get; set; }

        public string BankAccountName { get; set; }
        public string BankNumber { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankAccountType { get; set; }

        public string RegistrationStatus { get; set; }

        public System.DateTime? LastReconcileDate { get; set; }
    }
}
