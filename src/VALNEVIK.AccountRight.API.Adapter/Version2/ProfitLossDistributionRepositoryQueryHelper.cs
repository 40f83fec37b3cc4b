/*
 * Reads the company file's profit-and-loss distribution setup: one profit split record and its
 * allocation lines, fetched with a single ApiAdapter that is disposed before projection.
 * Allocations are matched to the split by record id, sorted by line number and turned into account
 * entries, with accounts resolved from account links loaded in the same session. The result is a
 * list holding one ProfitLossDistribution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The Profit Loss repositor query helper.
    /// </summary>
    internal partial class ProfitLossDistributionRepositoryQueryHelper : QueryHelperEx<ProfitLossDistribution>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfitLossDistributionRepositoryQueryHelper" /> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public ProfitLossDistributionRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Gets the entities from the underlying data source.
        /// </summary>
        /// <param name="apiCompanyFile">The api Company File informatioQn. Cannot be NULL.</param>
        /// <param name="filterPredicate">The OData filter.</param>
        /// <returns>
        /// The entities with the matching filter criteria.
        /// </returns>
        protected override IEnumerable<ProfitLossDistribution> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            List<ProfitSplitDto> profitSplitDtos = new List<ProfitSplitDto>();
            // Holds every fetched allocation; the projection below keeps only those belonging to
            // the chosen split.
            IList<ProfitSplitAllocationDto> profitSplitAllocations;

            // Keyed by account record id; the indexer lookups below throw KeyNotFoundException
            // when an allocation names an id missing from it.
            Dictionary<int, AccountLink> accountLinks;
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                accountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);

                // Only the first row after ranging and ordering is kept. If the query yields no
                // rows, FirstOrDefault gives null and that null is still added, so the list always
                // has exactly one element.
                var profitSplitDto = apiAdapter.FetchQuery<ProfitSplitDto>(ProfitSplitsQuery())
                    .CalculateRangeAndApplyOrdering().FirstOrDefault();

                profitSplitDtos.Add(profitSplitDto);

                profitSplitAllocations = apiAdapter.FetchQuery<ProfitSplitAllocationDto>(ProfitSplitAllocationsQuery());
            }

            // Runs after the adapter is disposed, using only the fetched DTOs and the link
            // dictionary.
            return profitSplitDtos
                .Select(profitSplitDto =>
                {
                    var allocations = profitSplitAllocations
                        .Where(a => a.ProfitSplitRecordId == profitSplitDto.Maybe(b => b.RecordId)).ToList();

                    // The row version combines each allocation's counter with the split's counter,
                    // passing a zero counter as Maybe's fallback, so a change to any line changes
                    // it. A null PartnerAccountRecordId becomes 0 through GetValueOrDefault and is
                    // looked up as key 0.
                    return new ProfitLossDistribution
                    {
                        RowVersion = Enumerable.Concat(allocations.Select(ig => ig.ChangeCtr),
                            new[] { profitSplitDto.Maybe(a => a.ChangeCtr, 0L.ToBytes().ToArray()) }).CreateAggregateRowVersion(),
                        Entity = profitSplitDto.Maybe(a => a.CompanyType.MapToProfitLossDistributionEntityType()),
                        ProfitLossDistributionAccounts = allocations
                          .OrderBy(a => a.LineNumber)
                          .Select(a => new ProfitLossDistributionAccount
                          {
                              HeaderAccount = accountLinks[a.PartnerAccountRecordId.GetValueOrDefault()],
                              CurrentEarningsAccount = accountLinks[a.CurrentEarningsAccountRecordId],
                              RetainedEarningsAccount = accountLinks[a.RetainedEarningsAccountRecordId],
                              Value = a.AllocationValue,
                              Unit = a.AllocationType.MapToProfitLossDistributionUnit()
                          }).ToArray()
                    };
                }).ToList();
        }

        /// <inheritdoc />
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // No id-based predicate is built, so single-entity lookups get null here.
            return null;
        }
    }
}
