/*
 * Builds JournalTransaction API objects from LLBLGen queries against a company file, picking one
 * of two fetch paths by the ApplyODataPagingOnDbLevel setting. GetEntities first registers which
 * database field each OData property path maps to, then passes the filter to one of the two paths.
 * The current path fetches the root rows, then their lines in parameter-limited batches by record
 * id, then only the job links those lines reference. The legacy path fetches all matching roots
 * and lines in two queries and keeps the links in properties. Both paths load all data into
 * record-id dictionaries before returning, and a MapLines overload attaches lines, accounts and
 * jobs to each transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using static SD.LLBLGen.Pro.QuerySpec.JoinOperandExtensionMethods;
using static SD.LLBLGen.Pro.QuerySpec.IsNullPredicateProducers;
using Microsoft.Data.OData;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class JournalTransactionRepositoryQueryHelperEx : QueryHelperEx<JournalTransaction>
    {
        /// <summary>
        /// Kept alongside the base class copy so this class can log which fetch path and paging
        /// mode each request used.
        /// </summary>
        private IApiRequestLogWriter _logWriter;

        /// <summary>
        /// Aliases that give the BusinessEvent Type and Uid columns stable names in the joined
        /// projection, so filters and mapping can refer to them without clashing with
        /// JournalTransaction columns.
        /// </summary>
        private const string SourceTransactionUidColumnAlias = "SourceTransactionUidColumnAlias";
        private const string SourceTransactionTypeColumnAlias = "SourceTransactionTypeColumnAlias";

        /// <summary>
        /// Largest number of ids put into one lines query, which keeps each query under the SQL
        /// Server limit of 2100 parameters per command.
        /// </summary>
        private const int SqlParameterLimit = 2000;

        public JournalTransactionRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
            _logWriter = requestLogWriter;
        }

        /// <summary>
        /// Registers how OData property paths map to database fields, then picks a fetch path by
        /// the toggle; the mappings must be in place before either path builds its query.
        /// </summary>
        protected override IEnumerable<JournalTransaction> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            var hConfig = apiCompanyFile.CompanyFile.Application.ConfigurationSettings;
            _logWriter.LogInformation($"JournalTransactionRepositoryQueryHelperEx: Toggle 'ApplyODataPagingOnDbLevel' = {hConfig.ApplyODataPagingOnDbLevel}.");

            if (!hConfig.ApplyODataPagingOnDbLevel)
            {
                // Legacy mappings use plain fields, because the legacy queries add their own
                // joins.
                AddPropertyMapCache(GetFullODataPropertyPathName<Guid>(i => i.UID), new PropertyMapEntry(JournalTransactionFields.Uid, false, false));
                AddPropertyMapCache(GetFullODataPropertyPathName<DateTime?>(i => i.DateOccurred), new PropertyMapEntry(JournalTransactionFields.DateOccurred, false, false));
                AddPropertyMapCache(GetFullODataPropertyPathName<DateTime?>(i => i.DatePosted), new PropertyMapEntry(JournalTransactionFields.DatePosted, false, false));
                AddPropertyMapCache(GetFullODataPropertyPathName<JournalType>(i => i.JournalType), new PropertyMapEntry(JournalTransactionFields.JournalType, Converters.StringToEnum<JournalType>()));
                // Filtering on SourceTransaction.UID in the legacy path needs BusinessEvent, so
                // this entry carries the inner join that is added to the query when the property
                // is used.
                AddPropertyMapCache(GetFullODataPropertyPathName<Guid>(i => i.SourceTransaction.UID), new PropertyMapEntry(BusinessEventFields.Uid, (factory, query) => query.InnerJoin(factory.BusinessEvent).On(JournalTransactionFields.BusinessEventId == BusinessEventFields.RecordId)));

                                            return GetEntitiesWithoutPagingAndFilteringDirectly(apiCompanyFile, filterPredicate);
            }

            // The current root query already joins BusinessEvent, so the source transaction
            // entries below use aliased fields and no extra join.
            AddPropertyMapCache(GetFullODataPropertyPathName<Guid>(i => i.UID), new PropertyMapEntry(JournalTransactionFields.Uid, false, false));
            AddPropertyMapCache(GetFullODataPropertyPathName<string>(i => i.DisplayID), new PropertyMapEntry(JournalTransactionFields.EventIdentifier, false, false));
            AddPropertyMapCache(GetFullODataPropertyPathName<DateTime?>(i => i.DateOccurred), new PropertyMapEntry(JournalTransactionFields.DateOccurred, false, true));
            AddPropertyMapCache(GetFullODataPropertyPathName<DateTime?>(i => i.DatePosted), new PropertyMapEntry(JournalTransactionFields.DatePosted, false, true));
            AddPropertyMapCache(GetFullODataPropertyPathName<string>(i => i.Description), new PropertyMapEntry(JournalTransactionFields.Description, false, false));
            AddPropertyMapCache(GetFullODataPropertyPathName(i => i.JournalType), new PropertyMapEntry(JournalTransactionFields.JournalType, Converters.StringToEnum<JournalType>()));
            // An OData value for the source transaction type is parsed as a SourceTransactionType
            // and turned into its BusinessEvent type, so the filter compares against the value
            // stored in the Type column.
            AddPropertyMapCache(GetFullODataPropertyPathName(i => i.SourceTransaction.TransactionType), 
                    new PropertyMapEntry(
                        BusinessEventFields.Type.SetFieldAlias(SourceTransactionTypeColumnAlias),
                        x => ((SourceTransactionType)Converters.StringToEnum<SourceTransactionType>().Invoke(x)).BusinessEventForTransactionType()));
            AddPropertyMapCache(GetFullODataPropertyPathName<Guid>(i => i.SourceTransaction.UID), new PropertyMapEntry(BusinessEventFields.Uid.SetFieldAlias(SourceTransactionUidColumnAlias), false, false));

                        return GetEntitiesWithPagingAndFilteringDirectly(apiCompanyFile, filterPredicate);
        }

        /// <summary>
        /// When the key is non-empty, the entry is non-null and the key is already cached, the
        /// existing entry is kept. On repeated GetEntities calls on one instance, the first mapping
        /// registered for a path is therefore not replaced.
        /// </summary>
        private void AddPropertyMapCache(string key, PropertyMapEntry entry)
        {
            if (!string.IsNullOrEmpty(key) && entry != null && PropertyMapCache.TryGetEntry(key, out _)) return;
                
            PropertyMapCache[key] = entry;
        }

        /// <summary>
        /// Every query runs while the adapter is open, and the results are held in a list and
        /// dictionaries. The deferred Select that is returned touches only that in-memory data, so
        /// it still works after the adapter is disposed.
        /// </summary>
        private IEnumerable<JournalTransaction> GetEntitiesWithPagingAndFilteringDirectly(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, List<JournalTransactionLineDto>> lines;
            List<JournalTransactionDto> rootEntities;
            Dictionary<int, AccountLink> accountLinks;
            Dictionary<int, JobLink> jobLinks;
            
            using var adapter = new ApiAdapter(apiCompanyFile);

            rootEntities = GetRootEntities(filterPredicate, adapter);
                                    
            // Lines are fetched only for the root record ids that were returned. With no roots the
            // id array is empty, no lines query runs and every transaction gets no lines.
            lines = GetLinesInBatches(adapter, filterPredicate, rootEntities.Select(t => t.RecordId).ToArray());
          
            // All account links are loaded, while job links are narrowed to the distinct job ids
            // on the fetched lines.
            accountLinks = adapter.GetAccountLinks();
            // Example: lines with JobId 7, 7, null and 9 give the ids [7, 9], so only those two
            // job links are fetched.
            var jobRecordIds = lines
                .SelectMany(line => line.Value.Where(x => x.JobId != null)
                        .Select(l => l.JobId.GetValueOrDefault())).Distinct()
                    .ToArray();

            jobLinks = adapter.GetJobLinks(jobRecordIds);

            return rootEntities
                .Select(x => new JournalTransaction
                {
                    DisplayID = x.DisplayId,
                    RowVersion = x.ChangeCounter.ToLong(),
                    JournalType = (JournalType)x.JournalType,
                    DateOccurred = x.DateOccured,
                    DatePosted = x.DatePosted,
                    Description = x.Description,
                    UID = x.UID,
                    Lines = MapLines(lines, accountLinks, jobLinks, x.RecordId).ToList(),
                    SourceTransaction = new SourceTransaction { UID = x.SourceTransactionId, TransactionType = x.SourceTransactionType.TransactionTypeForBusinessEvent() }
                });
        }

        /// <summary>
        /// Runs the root and lines queries with the same filter and no batching. ToDictionary
        /// throws ArgumentException if two root rows share a RecordId.
        /// </summary>
        [Obsolete("This method is kept for backward compatibility. Use GetEntitiesWithPagingAndFilteringDirectly instead.")]
        private IEnumerable<JournalTransaction> GetEntitiesWithoutPagingAndFilteringDirectly(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, List<JournalTransactionLineDto>> lines;
            Dictionary<int, JournalTransactionDto> rootEntities;
            
            using var adapter = new ApiAdapter(apiCompanyFile);
            
            rootEntities = adapter
                .FetchQuery(JournalTransactionsQuery(filterPredicate))
                .ToDictionary(x => x.RecordId, x => x);
           
            lines = adapter
                .FetchQuery(JournalTransactionLinesQuery(filterPredicate))
                .GroupBy(l => l.TransactionRecordId)
                .ToDictionary(l => l.Key, l => l.ToList());

            // These properties are shared state read by the two-argument MapLines, so they must be
            // set before the returned sequence is enumerated.
            AccountLinks = adapter.GetAccountLinks();
            JobLinks = adapter.GetJobLinks(lines
                .SelectMany(line => line.Value.Where(x => x.JobId != null)
                        .Select(l => l.JobId.GetValueOrDefault())).Distinct()
                    .ToArray());

            return rootEntities.Values
                .Select(x => new JournalTransaction
                {
                    DisplayID = x.DisplayId,
                    RowVersion = x.ChangeCounter.ToLong(),
                    JournalType = (JournalType)x.JournalType,
                    DateOccurred = x.DateOccured,
                    DatePosted = x.DatePosted,
                    Description = x.Description,
                    UID = x.UID,
                    Lines = MapLines(lines, x.RecordId).ToList(),
                    SourceTransaction = new SourceTransaction { UID = x.SourceTransactionId, TransactionType = x.SourceTransactionType.TransactionTypeForBusinessEvent() }
                });
        }

        /// <summary>
        /// Set by the legacy fetch path for each call and read by the legacy MapLines.
        /// </summary>
        [Obsolete("This property is kept for backward compatibility. To be removed.")]
        protected Dictionary<int, AccountLink> AccountLinks { get; set; }

        [Obsolete("This property is kept for backward compatibility. To be removed.")]
        protected Dictionary<int, JobLink> JobLinks { get; set; }

        /// <summary>
        /// When lines is null, the condition is null rather than false, so mapping goes on over the
        /// empty list and yields nothing. Null account or job ids are looked up under key 0, and
        /// the indexer throws KeyNotFoundException for any key missing from AccountLinks or
        /// JobLinks.
        /// </summary>
        [Obsolete("This method is kept for backward compatibility. Use MapLines with accountLinks and jobLinks parameters instead.")]
        private IEnumerable<JournalTransactionLine> MapLines(Dictionary<int, List<JournalTransactionLineDto>> lines, int recordId)
        {
            var transactionLines = new List<JournalTransactionLineDto>();
            if (lines?.TryGetValue(recordId, out transactionLines) == false)
            {
                return Enumerable.Empty<JournalTransactionLine>();
            }

            return transactionLines
                .Select(l => new JournalTransactionLine
                {
                    Amount = l.Amount,
                    IsCredit = l.IsCredit,
                    LineDescription = l.Description,
                    Account = AccountLinks[l.AccountId.GetValueOrDefault()],
                    Job = JobLinks[l.JobId.GetValueOrDefault()],
                    ReconciledDate = l.ReconciledDate,
                    UnitCount = l.UnitCount
                });
        }
        
        /// <summary>
        /// Starts from JournalTransaction inner-joined to BusinessEvent, appends the joins that the
        /// filtered OData properties need, and projects with the given expression. The filter is
        /// ANDed onto the non-null BusinessEventId condition, and then the OData-related where
        /// filter is added.
        /// </summary>
        private DynamicQuery<T> CreateRootQuery<T>(IPredicate filterPredicate, Expression<Func<T>> projectionFunc)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.JournalTransaction.InnerJoin(factory.BusinessEvent).On(JournalTransactionFields.BusinessEventId == BusinessEventFields.RecordId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(projectionFunc)
                .Where(JournalTransactionFields.BusinessEventId.IsNotNull());

            query.AndWhere(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>
        /// A null Options skips the top/skip check, because null == false is false, and it also
        /// counts as paging not applied directly.
        /// </summary>
        private DynamicQuery<JournalTransactionDto> AddPagingToRootQuery(DynamicQuery<JournalTransactionDto> query, IPredicate filterPredicate, ApiAdapter adapter)
        {
            if (Options?.ValidateTopAndSkipOptions == false)
            {
                throw new ODataException($"Cannot execute this OData Query - please check that the paging parameters are correct. Check our API documentation for more information.");
            }

            var result = ApplyODataPaging(query);
            var paginationAppliedDirectly = Options?.PagingAppliedDirectly ?? false;
            _logWriter.LogInformation($"GeneralLedger/JournalTransaction is applying paging directly: {paginationAppliedDirectly}");

            // When paging runs in the database, the returned page holds only one slice of the
            // rows. The inline count therefore comes from a separate count query over the same
            // filter before paging.
            if (paginationAppliedDirectly)
            {
                CalculateInlineCountBeforePaging(GetRootEntityCount(adapter, filterPredicate));
            }        

            return result;
        }
        
        private Dictionary<int, List<JournalTransactionLineDto>> GetLinesInBatches(ApiAdapter adapter, IPredicate filterPredicate, int[] transactionRecordIds)
        {
            var results = new List<JournalTransactionLineDto>();
    
            // Walks the ids in steps of SqlParameterLimit. For example, 4500 ids give batches
            // starting at 0, 2000 and 4000 with sizes 2000, 2000 and min(2000, 500) = 500.
            for (var i = 0; i < transactionRecordIds.Length; i += SqlParameterLimit )
            {
                var batchSize = Math.Min(SqlParameterLimit, transactionRecordIds.Length - i);
                // The ArraySegment views a slice of the existing array, so no per-batch copy of
                // the ids is made.
                var batch = new ArraySegment<int>(transactionRecordIds, i, batchSize);
        
                var query = EntityLinesQuery(batch);

                var entities = adapter.FetchQuery(query);
                results.AddRange(entities);
            }
    
            // Group results
            return results.GroupBy(l => l.TransactionRecordId)
                         .ToDictionary(l => l.Key, l => l.ToList());
        }

        /// <summary>
        /// Returns nothing when lines is null or the record has no lines. An account or job is null
        /// when its id is null or has no entry in the link dictionaries, so a missing link never
        /// throws here.
        /// </summary>
        private IEnumerable<JournalTransactionLine> MapLines(
            Dictionary<int, List<JournalTransactionLineDto>> lines,
            Dictionary<int, AccountLink> accountLinks,
            Dictionary<int, JobLink> jobLinks,
            int recordId)
        {
            if (lines == null || !lines.TryGetValue(recordId, out var transactionLines))
            {
                return Enumerable.Empty<JournalTransactionLine>();
            }

            return transactionLines
                .Select(line => new JournalTransactionLine
                {
                    Amount = line.Amount,
                    IsCredit = line.IsCredit,
                    LineDescription = line.Description,
                    Account = line.AccountId.HasValue
                        ? accountLinks.TryGetValue(line.AccountId.Value, out var accountLink)
                            ? accountLink
                            : null
                        : null,
                    Job = line.JobId.HasValue
                        ? jobLinks.TryGetValue(line.JobId.Value, out var jobLink)
                            ? jobLink
                            : null
                        : null,
                    ReconciledDate = line.ReconciledDate,
                    UnitCount = line.UnitCount
                });
        }
        
        /// <summary>
        /// Matches a single journal transaction by its Uid column.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return JournalTransactionFields.Uid == id;
        }
    }
}
