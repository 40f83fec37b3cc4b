/*
 * Defines the QuerySpec queries for bank feed transactions. A key query locates one by UID. A
 * listing query projects each transaction to a StatemenDto with the AccountId of its bank feed
 * account and, when matched, the UID and type of the business event it was matched to. Unlike the
 * business event queries, neither adds a type condition, so the caller's predicate is the only
 * filter.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class StatementQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException on a key that is not a GUID.
            return Common.Extensions.PrimaryKeyQuery<BankFeedTransactionEntity>(BankFeedTransactionFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The bank feed transactions with their feed account's account and, when matched, the business event they
        /// were matched to.
        /// </summary>
        private DynamicQuery<StatemenDto> GetEntitiesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner join drops any transaction whose bank feed account row is not found. The
            // left join keeps unmatched transactions, with SourceTransactionUid and
            // SourceTransactionType null. No ordering is set, so row order is left to the
            // database.
            var query = factory.Create()
                .From(factory.BankFeedTransaction
                    .InnerJoin(factory.BankFeedAccount).On(BankFeedAccountFields.RecordId == BankFeedTransactionFields.BankFeedAccountId)
                    .LeftJoin(factory.BusinessEvent).On(BusinessEventFields.RecordId == BankFeedTransactionFields.BusinessEventId))
                .Select(() => new StatemenDto
                {
                    RecordID = BankFeedTransactionFields.RecordId.ToValue<int>(),
                    UID = BankFeedTransactionFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BankFeedTransactionFields.ChangeCtr.ToValue<byte[]>(),
                    StatementDate = BankFeedTransactionFields.StatementDate.ToValue<DateTime>(),
                    Date = BankFeedTransactionFields.Date.ToValue<DateTime>(),
                    Description = BankFeedTransactionFields.Description.ToValue<string>(),
                    TextField = BankFeedTransactionFields.TextField.ToValue<string>(),
                    Reference = BankFeedTransactionFields.Reference.ToValue<string>(),
                    AccountId = BankFeedAccountFields.AccountId.ToValue<int>(),
                    Amount = BankFeedTransactionFields.Amount.ToValue<decimal>(),
                    IsCredit = BankFeedTransactionFields.IsCredit.ToValue<bool>(),
                    Status = BankFeedTransactionFields.Status.ToValue<FeedTransactionStatus>(),
                    SourceTransactionUid = BusinessEventFields.Uid.ToValue<Guid?>(),
                    SourceTransactionType = BusinessEventFields.Type.ToValue<BusinessEventOfType?>()
                });
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
