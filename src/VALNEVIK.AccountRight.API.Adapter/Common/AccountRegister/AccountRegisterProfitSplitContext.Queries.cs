/*
 * Supplies the context's profit split and allocation queries by delegating to ProfitSplitQueries,
 * so both projections are defined in one place.
 */
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    public partial class AccountRegisterProfitSplitContext
    {
        private static DynamicQuery<ProfitSplitDto> ProfitSplitsQuery() => ProfitSplitQueries.ProfitSplits();

        private static DynamicQuery<ProfitSplitAllocationDto> ProfitSplitAllocationsQuery() => ProfitSplitQueries.ProfitSplitAllocations();
    }
}
