/*
 * Builds the LLBLGen QuerySpec queries that read transfer money transactions: a lookup of one
 * business event by its UID, and a projection of business events with their lines and optional
 * category into TransferMoneyTxnDto rows. Both keep only business events of
 * TransferMoneyEventType, so a UID or filter that matches another kind of business event returns
 * no row.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class TransferMoneyTxnRepositoryQueryHelper
    {
        /// <summary>
        /// Guid.Parse throws on a key that is not a GUID, so a malformed surrogate key fails here
        /// and the query is never run.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // The type condition keeps a UID that belongs to another kind of business event from
            // being found as a transfer.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(
                BusinessEventFields.Uid == Guid.Parse(surrogateKey) & BusinessEventFields.Type == TransferMoneyEventType);
        }

        /// <summary>
        /// The transfers of money that pass the predicate: the account the money comes from is the transfer's, the one it
        /// goes to its line's.
        /// </summary>
        private DynamicQuery<TransferMoneyTxnDto> TransferMoneyQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner join to the lines drops an event that has no line and gives one row per
            // line, each repeating the event's RecordID with that line's Amount and ToAccountId.
            // The left join keeps events without a category; their category fields come back null,
            // which is why Uid is read as Guid?.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .InnerJoin(factory.BusinessEventLine).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.Category.As(AliasCategory)).On(BusinessEventFields.CategoryId == CategoryFields.RecordId.SetObjectAlias(AliasCategory)))
                .Select(() => new TransferMoneyTxnDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    TransferNumber = BusinessEventFields.Description.ToValue<string>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    Date = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    FromAccountId = BusinessEventFields.AccountId.ToValue<int>(),
                    ToAccountId = BusinessEventLineFields.AccountId.ToValue<int>(),
                    Category = new CategoryLinkQueryDto
                    {
                        Uid = CategoryFields.Uid.SetObjectAlias(AliasCategory).ToValue<Guid?>(),
                        Name = CategoryFields.CategoryName.SetObjectAlias(AliasCategory).ToValue<string>(),
                        DisplayID = CategoryFields.CategoryNumber.SetObjectAlias(AliasCategory).ToValue<string>()
                    }
                })
                .Where(BusinessEventFields.Type == TransferMoneyEventType);
            // The caller's predicate is added to the type filter rather than replacing it, so it
            // can only narrow the result.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
