using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class ProfitLossDistributionRepositoryQueryHelper
    {
        /// <summary>
        /// Both queries are shared through ProfitSplitQueries so other callers read splits the same
        /// way.
        /// </summary>
        private static DynamicQuery<ProfitSplitDto> ProfitSplitsQuery() => ProfitSplitQueries.ProfitSplits();

        private static DynamicQuery<ProfitSplitAllocationDto> ProfitSplitAllocationsQuery() => ProfitSplitQueries.ProfitSplitAllocations();

        /// <summary>
        /// The profit and loss distribution is the company file's one setting and has no UID of its own.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Surrogate key lookups are rejected.
            throw new NotSupportedException("The profit and loss distribution has no UID to look up.");
        }
    }
}
