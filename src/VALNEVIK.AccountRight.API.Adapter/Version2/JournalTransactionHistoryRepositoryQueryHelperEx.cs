using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using Microsoft.Data.OData;
using System;
using System.Collections.Generic;
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class JournalTransactionHistoryRepositoryQueryHelperEx : QueryHelperEx<JournalTransactionHistory>
    {
        /// <summary>
        /// Name of the second JournalTransaction in the self-join. The join condition and the
        /// GroupUID mapping must both use this same alias.
        /// </summary>
        private const string SelfJoinTableAlias = nameof(SelfJoinTableAlias);
        /// <summary>
        /// Field alias on the BusinessEvent UID, so that sorting on the source transaction UID
        /// refers to a named column.
        /// </summary>
        private const string SourceTransactionUidColumnAlias = nameof(SourceTransactionUidColumnAlias);

        public JournalTransactionHistoryRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }
        
        /// <summary>
        /// Runs once per type. It maps each OData property path to the database field or expression
        /// that is used when filtering and sorting.
        /// </summary>
        static JournalTransactionHistoryRepositoryQueryHelperEx()
        {
            EntityField2 operationTypeExpression = GetOperationTypeEntityField();
            EntityField2 datePostedExpression = GetDatePostedEntityField();

            PropertyMapCache[GetFullODataPropertyPathName((JournalTransactionHistory i) => i.UID)] = new PropertyMapEntry(JournalTransactionFields.Uid);
            // DateOccurred and DatePosted can be used in filters but are marked allowSorting
            // false.
            PropertyMapCache[GetFullODataPropertyPathName((JournalTransactionHistory i) => i.DateOccurred)] = new PropertyMapEntry(JournalTransactionFields.DateOccurred, allowSorting: false);
            PropertyMapCache[GetFullODataPropertyPathName((JournalTransactionHistory i) => i.DatePosted)] = new PropertyMapEntry(datePostedExpression, allowSorting: false);
            // Filter values arrive as strings. They are parsed into the API enum and then mapped
            // to the Huxley value, so they compare against stored values.
            PropertyMapCache[GetFullODataPropertyPathName((JournalTransactionHistory i) => i.JournalType)] = new PropertyMapEntry(JournalTransactionFields.JournalType, o => ((JournalType)Converters.StringToEnum<JournalType>().Invoke(o)).MapToHuxley());
            // Reads the Uid from the self-joined row. That row is the group's anchor record, or
            // the record itself when GroupId is null.
            PropertyMapCache[GetFullODataPropertyPathName((JournalTransactionHistory i) => i.GroupUID)] = new PropertyMapEntry(JournalTransactionFields.Uid.SetObjectAlias(SelfJoinTableAlias));
            PropertyMapCache[GetFullODataPropertyPathName((JournalTransactionHistory i) => i.SourceTransaction.UID)] = new PropertyMapEntry(BusinessEventFields.Uid.SetFieldAlias(SourceTransactionUidColumnAlias), allowSorting: true);
            PropertyMapCache[GetFullODataPropertyPathName((JournalTransactionHistory i) => i.OperationType)] = new PropertyMapEntry(operationTypeExpression, o => ((JournalTransactionOperationType)Converters.StringToEnum<JournalTransactionOperationType>().Invoke(o)).MapToHuxley());
        }

        /// <summary>
        /// Example: a Reversal row is filtered by its LastModified value. Every other operation
        /// type uses DatePosted.
        /// </summary>
        private static EntityField2 GetDatePostedEntityField()
        {
            //DatePosted for IRE/RAI has always been set to null in the legacy API and into DS.
            //Hence, ignoring these records when the filter predicate has a DatePosted condition.
            var datePostedFunction = Functions.IIF(
                JournalTransactionFields.AuditOperationType == SecurityAuditJournalTransactionOperationType.InsertReversal |
                JournalTransactionFields.AuditOperationType == SecurityAuditJournalTransactionOperationType.Reversal,
                JournalTransactionFields.LastModified, JournalTransactionFields.DatePosted);
            var datePostedExpression = new EntityField2(string.Empty, datePostedFunction);
            return datePostedExpression;
        }

        /// <summary>
        /// Update audit rows are reported as Insert. All other operation types pass through
        /// unchanged.
        /// </summary>
        private static EntityField2 GetOperationTypeEntityField()
        {
            //This is an artifact of the legacy DS. Ideally this should not exist.
            //IRE is audited as update when the record is created for the first time.
            var operationTypeFunction =
                Functions.IIF(JournalTransactionFields.AuditOperationType == SecurityAuditJournalTransactionOperationType.Update,
                    SecurityAuditJournalTransactionOperationType.Insert, JournalTransactionFields.AuditOperationType);
            var operationTypeExpression = new EntityField2(string.Empty, operationTypeFunction);
            return operationTypeExpression;
        }

        /// <summary>
        /// All database reads happen inside one adapter. Mapping runs after it is disposed, using
        /// only data that is already in memory.
        /// </summary>
        protected override IEnumerable<JournalTransactionHistory> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<JournalTransactionHistoryDto> transactions;
            Dictionary<int, List<JournalTransactionHistoryLineDto>> allLines;
            Dictionary<int, AccountLink> accountLinks;
            Dictionary<int, JobLink> jobLinks;

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                transactions = GetRootEntities(filterPredicate, adapter);

                //Using batches since a single query for lines and accounts fails with larger datasets.
                var transactionsRecordIds = transactions.Select(t => t.RecordId).ToArray();
                allLines = GetLinesInBatches(adapter, transactionsRecordIds);

                accountLinks = adapter.GetAccountLinks();
                // Must come after GetLinesInBatches, because the job ids are collected from the
                // fetched lines.
                jobLinks = GetJobLinks(adapter, allLines);
            }

            return MapDtoToApiContract(transactions, allLines, accountLinks, jobLinks);
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id) => JournalTransactionFields.Uid == id;

        private IEnumerable<JournalTransactionHistory> MapDtoToApiContract(List<JournalTransactionHistoryDto> transactions,
            Dictionary<int, List<JournalTransactionHistoryLineDto>> allLines, Dictionary<int, AccountLink> accountLinks, Dictionary<int, JobLink> jobLinks)
        {
            // Deferred projection. It only reads the in-memory collections, so enumerating it
            // after the adapter is gone still works. It assumes SourceTransactionType has a value
            // whenever SourceTransactionId does.
            return transactions.Select(x => new JournalTransactionHistory
            {
                DisplayID = x.DisplayId,
                RowVersion = x.ChangeCounter.ToLong(),
                JournalType = x.JournalType.MapToApiContract(),
                DateOccurred = x.DateOccurred,
                DatePosted = x.GetDatePostedForApi(),
                Description = x.Description,
                UID = x.UID,
                Lines = MapLinesDtoToApiContract(allLines, x.RecordId, accountLinks, jobLinks).ToList(),
                SourceTransaction = x.SourceTransactionId == null
                    ? null
                    : new SourceTransaction
                    {
                        UID = x.SourceTransactionId.Value,
                        TransactionType = x.SourceTransactionType.Value.TransactionTypeForBusinessEvent()
                    },
                OperationType = x.OperationType.MapToApiContract(),
                GroupUID = x.GroupUID
            });
        }

        private IEnumerable<JournalTransactionLine> MapLinesDtoToApiContract(
            Dictionary<int, List<JournalTransactionHistoryLineDto>> allLines, int transactionRecordId,
            Dictionary<int, AccountLink> accountLinks, Dictionary<int, JobLink> jobLinks)
        {
            var lines = new List<JournalTransactionHistoryLineDto>();

            // If allLines is null, the comparison is null == false, which is false. The empty list
            // created above is then used. A transaction with no lines yields an empty sequence.
            if (allLines?.TryGetValue(transactionRecordId, out lines) == false)
                return Enumerable.Empty<JournalTransactionLine>();

            return lines.Select(l => new JournalTransactionLine
            {
                Amount = l.Amount,
                IsCredit = l.IsCredit,
                LineDescription = l.Description,
                Account = accountLinks[l.AccountId.GetValueOrDefault()],
                Job = jobLinks[l.JobId.GetValueOrDefault()],
                ReconciledDate = l.ReconciledDate,
                UnitCount = l.UnitCount
            });
        }

        private DynamicQuery<T> CreateRootQuery<T>(IPredicate filterPredicate, System.Linq.Expressions.Expression<Func<T>> projectionFunc)
        {
            var factory = new QueryFactory();

            // Uses GroupId when it is set, otherwise the record's own id. Example: record 10 with
            // GroupId 7 joins to record 7, while record 12 with no GroupId joins to itself.
            var groupField = new EntityField2(string.Empty, Functions.IIF(JournalTransactionFields.GroupId == DBNull.Value, JournalTransactionFields.RecordId, JournalTransactionFields.GroupId));

            #region Workaround for relative ordering
            /*
             * The API needed to expose the GroupUID in JournalTransaction. While this property can be derived based on GroupId,
             * sorting journal transactions on this property creates problems as the grouping is performed at the service layer in memory.
             *
             * The group members will not be fetched after paging and the sorting will occur only on the paged collection.
             *
             * To circumvent the problem, we use a custom column expression in the join definition to pick either the current record's
             * uid if grouping is not performed, or the uid of the first member - which is used in the grouping in the API.
             *
             * Also, this same column is used as a replacement for sorting on source transaction uid, as the sort clause will otherwise
             * generate and append the column name in the merged query as a needed column. It does not recognise that we need this
             * column, and generates a GROUP BY query. This is because the JT join is enclosed with a subquery at this point.
             */

            var query = factory.Create()
                .Select(projectionFunc)
                .From(factory.JournalTransaction
                    .InnerJoin(factory.JournalTransaction.As(SelfJoinTableAlias))
                    .On(groupField == JournalTransactionFields.RecordId.SetObjectAlias(SelfJoinTableAlias))
                    .LeftJoin(factory.BusinessEvent)
                    .On(JournalTransactionFields.BusinessEventId == BusinessEventFields.RecordId)
                    .Call(x => AppendODataRelatedJoins(factory, x)));

            // The filter is added after the joins, so it can refer to the aliased self-join and
            // BusinessEvent fields.
            query.AndWhere(filterPredicate);

            #endregion

            return AppendODataRelatedWhereFilter(query);
        }

        private DynamicQuery<JournalTransactionHistoryDto> AddPagingToRootQuery(DynamicQuery<JournalTransactionHistoryDto> query)
        {
            // Results are always paged on RecordId in descending order, so higher record ids come
            // first.
            var sortClause = new SortClause(JournalTransactionFields.RecordId, null, SortOperator.Descending);

            var pagedQuery = ApplyODataPaging(query, sortClause);

            // Unless paging was applied directly in the query, an ODataException is thrown rather
            // than returning unpaged results.
            if (Options?.PagingAppliedDirectly == true)
                return pagedQuery;

            throw new ODataException("Cannot execute this OData Query - please check the $filter, $orderby and paging parameters are correct. Check our API documentation for more information.");
        }

        private Dictionary<int, List<JournalTransactionHistoryLineDto>> GetLinesInBatches(ApiAdapter adapter,
            int[] transactionRecordIds)
        {
            var lines = new List<JournalTransactionHistoryLineDto>();

            // Ids are sent in chunks of at most 2000. Example: 4500 ids give batches of 2000, 2000
            // and 500. An empty array runs no query and returns an empty dictionary.
            for (int i = 0; i < transactionRecordIds.Length; i += 2000)
            {
                var chunkLength = Math.Min(2000, transactionRecordIds.Length - i);
                var batch = new ArraySegment<int>(transactionRecordIds, i, chunkLength);

                var linesQuery = EntityLinesQuery(batch);

                var batchLines = adapter.FetchQuery<JournalTransactionHistoryLineDto>(linesQuery);
                lines.AddRange(batchLines);
            }

            // Keyed by transaction record id. Transactions without lines get no entry.
            return lines.GroupBy(l => l.TransactionRecordId).ToDictionary(l => l.Key, l => l.ToList());
        }

        private static Dictionary<int, JobLink> GetJobLinks(ApiAdapter adapter,
            Dictionary<int, List<JournalTransactionHistoryLineDto>> lines)
        {
            // Only distinct, non-null job ids are requested.
            var jobIds = lines
                .SelectMany(line => line.Value.Where(x => x.JobId != null))
                .Select(l => l.JobId.GetValueOrDefault())
                .Distinct().ToArray();

            return adapter.GetJobLinks(jobIds);
        }
    }
}
