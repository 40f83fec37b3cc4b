/*
 * Builds the queries that read journal transactions and their lines. Transactions go through a
 * shared root query with one projection. GetRootEntities adds paging and fetches,
 * GetRootEntityCount reuses the same filter with a one-column projection, and
 * JournalTransactionsQuery returns the unpaged query. Lines are read either by the same
 * transaction filter, joined through the transaction and its business event, or by a list of
 * transaction record ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class JournalTransactionRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<JournalTransactionEntity>(JournalTransactionFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The journal transactions of business events, filtered and paged as the OData query asks.
        /// </summary>
        private List<JournalTransactionDto> GetRootEntities(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // The root query is built first and then handed, with the same filter, to the paging
            // step, so the rows fetched are one page of the filtered set; ToList materialises
            // them.
            var query = AddPagingToRootQuery(CreateRootQuery(filterPredicate, JournalTransactionProjection()), filterPredicate, adapter);
            return adapter.FetchQuery(query).ToList();
        }

        /// <summary>
        /// How many journal transactions the filter gives before paging.
        /// </summary>
        private int GetRootEntityCount(ApiAdapter adapter, IPredicate filterPredicate)
        {
            // Only the record id is selected, which keeps the fetched rows small. The count is
            // taken from those fetched rows with no paging, and this method takes the adapter
            // first, unlike GetRootEntities.
            return adapter.FetchQuery(CreateRootQuery(filterPredicate,
                () => new QueryEntity { RecordId = JournalTransactionFields.RecordId.ToValue<int?>() })).Count;
        }

        private DynamicQuery<JournalTransactionDto> JournalTransactionsQuery(IPredicate filterPredicate)
        {
            return CreateRootQuery(filterPredicate, JournalTransactionProjection());
        }

        private static Expression<Func<JournalTransactionDto>> JournalTransactionProjection()
        {
            // The source-transaction fields come from the business event, so any query that uses
            // this projection must include that entity. The Uid alias keeps this column apart from
            // the transaction's own Uid.
            return () => new JournalTransactionDto
            {
                RecordId = JournalTransactionFields.RecordId.ToValue<int>(),
                UID = JournalTransactionFields.Uid.ToValue<Guid>(),
                ChangeCounter = JournalTransactionFields.ChangeCtr.ToValue<byte[]>(),
                DisplayId = JournalTransactionFields.EventIdentifier.ToValue<string>(),
                JournalType = JournalTransactionFields.JournalType.ToValue<int>(),
                DateOccured = JournalTransactionFields.DateOccurred.ToValue<DateTime>(),
                DatePosted = JournalTransactionFields.DatePosted.ToValue<DateTime>(),
                Description = JournalTransactionFields.Description.ToValue<string>(),
                SourceTransactionId = BusinessEventFields.Uid.SetFieldAlias(SourceTransactionUidColumnAlias).ToValue<Guid>(),
                SourceTransactionType = BusinessEventFields.Type.SetFieldAlias(SourceTransactionTypeColumnAlias).ToValue<BusinessEventOfType>()
            };
        }

        /// <summary>
        /// The lines of the journal transactions the filter gives (the filter is on the transactions).
        /// </summary>
        private DynamicQuery<JournalTransactionLineDto> JournalTransactionLinesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // A line is returned only when its transaction exists and links to a business event.
            // The Call step lets AppendODataRelatedJoins add further joins to the same chain.
            var query = factory.Create()
                .From(factory.JournalLine
                    .InnerJoin(factory.JournalTransaction).On(JournalTransactionFields.RecordId == JournalLineFields.JournalTransactionRecordId)
                    .InnerJoin(factory.BusinessEvent).On(JournalTransactionFields.BusinessEventId == BusinessEventFields.RecordId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(JournalTransactionLineProjection())
                .Where(JournalTransactionFields.BusinessEventId.IsNotNull());
            // The caller's filter is added with AND after the business-event condition, and
            // AppendODataRelatedWhereFilter is applied last to the combined query.
            query.AndWhere(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>
        /// The lines of the given journal transactions.
        /// </summary>
        private static DynamicQuery<JournalTransactionLineDto> EntityLinesQuery(IEnumerable<int> transactionRecordIds)
        {
            // The cast to object is needed because In takes an object array; ids 3 and 7 give
            // JournalTransactionRecordId IN (3, 7). With no From clause, the query reads only the
            // JournalLine fields that the projection and filter name.
            return new QueryFactory().Create()
                .Select(JournalTransactionLineProjection())
                .Where(JournalLineFields.JournalTransactionRecordId.In(transactionRecordIds.Cast<object>().ToArray()));
        }

        /// <summary>
        /// Account, job, reconciled date and unit count are nullable, so a line may lack any of
        /// them.
        /// </summary>
        private static Expression<Func<JournalTransactionLineDto>> JournalTransactionLineProjection()
        {
            return () => new JournalTransactionLineDto
            {
                RecordId = JournalLineFields.RecordId.ToValue<int>(),
                TransactionRecordId = JournalLineFields.JournalTransactionRecordId.ToValue<int>(),
                AccountId = JournalLineFields.AccountRecordId.ToValue<int?>(),
                JobId = JournalLineFields.JobId.ToValue<int?>(),
                Description = JournalLineFields.Description.ToValue<string>(),
                Amount = JournalLineFields.Amount.ToValue<decimal>(),
                IsCredit = JournalLineFields.IsCredit.ToValue<bool>(),
                ReconciledDate = JournalLineFields.ReconciledDate.ToValue<DateTime?>(),
                UnitCount = JournalLineFields.UnitCount.ToValue<decimal?>()
            };
        }
    }
}
