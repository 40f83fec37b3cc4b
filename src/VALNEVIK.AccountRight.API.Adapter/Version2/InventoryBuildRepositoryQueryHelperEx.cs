/*
 * Reads inventory build business events from a company file and turns them into API InventoryBuild
 * objects, each with its lines. The static constructor fills PropertyMapCache so OData filter and
 * sort paths resolve to database fields. GetEntities runs the header query from
 * InventoryBuildQuery with OData paging and stops if it finds no rows. When paging runs in SQL, it
 * also counts all matches and narrows the line query to the page's record ids. It then groups
 * lines by event record id, loads category and account link tables into properties, and projects
 * each header with its lines.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class InventoryBuildRepositoryQueryHelperEx : QueryHelperEx<InventoryBuild>
    {
        private const string AliasLocationIdentifier = "location_identifier";
        private const string AliasLocationName = "location_name";
        /// <summary>
        /// Alias for the joined Category table, so its fields can sit beside the BusinessEvent
        /// fields in one query.
        /// </summary>
        private const string AliasCategory = "alias_category";
        /// <summary>
        /// BusinessEvent type value used by FilterInventoryBuildEvent to pick out inventory builds.
        /// </summary>
        private const int InventoryBuildEventType = 9;
        /// <summary>
        /// GetCount combines this with the OData filter, so the total counts only inventory build
        /// events.
        /// </summary>
        protected IPredicate FilterInventoryBuildEvent
        {
            get { return BusinessEventFields.Type == InventoryBuildEventType; }
        }

        public InventoryBuildRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        /// <summary>
        /// Runs once per type and fills the shared PropertyMapCache, keyed by full OData property
        /// path, so filter and sort expressions can be translated to fields.
        /// </summary>
        static InventoryBuildRepositoryQueryHelperEx()
        {
            //Top Level Fields

            PropertyMapCache[GetFullODataPropertyPathName<InventoryBuild>(i => i.UID)] = new PropertyMapEntry(BusinessEventFields.Uid);
            // InventoryJournalNumber has no column of its own and is read from the event's
            // Description, matching how GetEntities fills it.
            PropertyMapCache[GetFullODataPropertyPathName<InventoryBuild>(i => i.InventoryJournalNumber)] = new PropertyMapEntry(BusinessEventFields.Description);
            PropertyMapCache[GetFullODataPropertyPathName<InventoryBuild>(i => i.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred);

            // Category.UID needs a field plus a join step: the entry supplies the aliased Category
            // field and a left join on CategoryId, so events without a category stay in the
            // result.
            PropertyMapCache[GetFullODataPropertyPathName<InventoryBuild>(i => i.Category.UID)] = new PropertyMapEntry
            (
                CategoryFields.Uid.SetObjectAlias(AliasCategory),
                (factory, query) => query.LeftJoin(factory.Category.As(AliasCategory)).On(BusinessEventFields.CategoryId == CategoryFields.RecordId.SetObjectAlias(AliasCategory))
            );
        }

        protected override IEnumerable<InventoryBuild> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var eventDetailsQuery = InventoryBuildQuery(filterPredicate);

                // Paging is applied only to the header query; lines are fetched afterwards for
                // whatever headers came back.
                var eventDetailsDtos = adapter.FetchQuery(ApplyODataPaging(eventDetailsQuery))
                    .ToList();

                // Returning early skips the line query and both link lookups when nothing matches.
                if (!eventDetailsDtos.Any())
                {
                    return Enumerable.Empty<InventoryBuild>();
                }

                IPredicate eventLineIdFilter = null;
                // With SQL-side paging the page no longer reveals the total, so the inline count
                // is taken before paging and the line query is narrowed to the ids on this page.
                if (Options != null && Options.PagingAppliedDirectly)
                {
                    var count = GetCount(adapter);
                    CalculateInlineCountBeforePaging(count);

                    var recordIds = eventDetailsDtos.Select(item => item.RecordID);

                    // A page of more than 2000 ids uses a BETWEEN on the smallest and largest id
                    // instead of an IN list. For ids 10, 500 and 9000 the range 10 to 9000 can
                    // fetch lines of other events, but those are never read, because lookup is by
                    // each header's own RecordID.
                    eventLineIdFilter = recordIds.Count() > 2000
                        ? new FieldBetweenPredicate(BusinessEventFields.RecordId, null, recordIds.Min(), recordIds.Max())
                        : (IPredicate) new FieldCompareRangePredicate(BusinessEventFields.RecordId, null, false, recordIds);
                }

                // eventLineIdFilter stays null when paging is not applied in SQL, so only
                // filterPredicate limits the lines. Grouping by RecordID lets each header find its
                // lines with one dictionary lookup.
                var eventLines = adapter.FetchQuery(InventoryBuildLineQuery(filterPredicate, eventLineIdFilter))
                    .GroupBy(l => l.RecordID)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Loaded on every call and kept in the properties the projection below reads.
                CategoryLinks = AdapterLinkHelpers.GetCategoryLinks(adapter);
                AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);

                return eventDetailsDtos.Select(dto =>
                {
                    // A null CategoryID is looked up under key 0 in CategoryLinks, and a null line
                    // AccountId under key 0 in AccountLinks.
                    var eventBuild = new InventoryBuild()
                    {
                        UID = dto.UID,
                        RowVersion = dto.ChangeCtr.ToLong(),
                        InventoryJournalNumber = dto.Description,
                        Date = dto.DateOccured,
                        Memo = dto.Memo,
                        Category = CategoryLinks[dto.CategoryID.GetValueOrDefault()]
                    };

                    // A header with no matching lines keeps Lines at its default.
                    if (eventLines.TryGetValue(dto.RecordID, out var line))
                    {
                        var lines = line.Select(dtoLine => new InventoryBuildLine()
                        {
                            RowID = dtoLine.RowID,
                            Quantity = dtoLine.UnitCount,
                            UnitCost = dtoLine.UnitAmount,
                            Amount = dtoLine.Amount,
                            Item = Extensions.ConvertToItemLink(dtoLine.ItemLink),
                            Account = AccountLinks[dtoLine.AccountId.GetValueOrDefault()],
                            Job = Extensions.ConvertToJobLink(dtoLine.JobLink),
                            Memo = dtoLine.Memo,
                            RowVersion = dtoLine.ChangeCtr.ToLong(),
                            Location = Extensions.ConvertToLocationLink(dtoLine.LocationLink)
                        }).ToList();

                        eventBuild.Lines = lines;
                    }

                    return eventBuild;
                });
            }
        }

        /// <summary>
        /// Counts BusinessEvent record ids that are of the inventory build type and, if present,
        /// also match the OData predicate.
        /// </summary>
        private int GetCount(ApiAdapter adapter)
        {
            var predicate = ODataPredicate == null
                ? FilterInventoryBuildEvent
                : FilterInventoryBuildEvent.And(ODataPredicate);

            return (int)adapter.GetScalar(BusinessEventFields.RecordId, null, AggregateFunction.Count, predicate);
        }

        /// <summary>
        /// Both dictionaries are keyed by database record id and replaced on each GetEntities call.
        /// </summary>
        protected Dictionary<int, CategoryLink> CategoryLinks { get; set; }
        protected Dictionary<int, AccountLink> AccountLinks { get; set; }

        /// <summary>
        /// Single-entity lookups match on the event's UID, not on its record id.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(System.Guid id)
        {
            return BusinessEventFields.Uid == id;
        }
    }
}
