/*
 * Builds the version 2 queries for bank feed accounts. One looks up a key by UID. The other lists
 * each feed account's own fields along with the LastReconcileDate of the account it is linked to.
 * The account table is left-joined under an alias, so a feed account with no account, or a link to
 * a missing one, is still listed with a null reconcile date. The caller's predicate is added with
 * AndWhere, and no OData joins or filters are applied.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class BankAccountRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException when surrogateKey is not a GUID, before any query
            // runs.
            return Common.Extensions.PrimaryKeyQuery<BankFeedAccountEntity>(BankFeedAccountFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The bank feed accounts, each with the last reconcile date of its account.
        /// </summary>
        private static DynamicQuery<BankFeedAccountDto> BankFeedAccountQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BankFeedAccount
                    .LeftJoin(factory.Account.As(AliasAccount)).On(AccountFields.RecordId.SetObjectAlias(AliasAccount) == BankFeedAccountFields.AccountId))
                .Select(() => new BankFeedAccountDto
                {
                    RecordId = BankFeedAccountFields.RecordId.ToValue<int>(),
                    UID = BankFeedAccountFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BankFeedAccountFields.ChangeCtr.ToValue<byte[]>(),
                    AccountId = BankFeedAccountFields.AccountId.ToValue<int?>(),
                    FinancialInstitutionName = BankFeedAccountFields.FinancialInstitutionName.ToValue<string>(),
                    FinancialInstitutionCode = BankFeedAccountFields.FinancialInstitutionCode.ToValue<string>(),
                    BankAccountName = BankFeedAccountFields.BankAccountName.ToValue<string>(),
                    BankNumber = BankFeedAccountFields.BankNumber.ToValue<string>(),
                    BankAccountNumber = BankFeedAccountFields.BankAccountNumber.ToValue<string>(),
                    BankAccountType = BankFeedAccountFields.BankAccountType.ToValue<string>(),
                    RegistrationStatus = BankFeedAccountFields.RegistrationStatus.ToValue<string>(),
                    LastReconcileDate = AccountFields.LastReconcileDate.SetObjectAlias(AliasAccount).ToValue<DateTime?>()
                });
            // The query returns with the caller's predicate as its only filter.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
