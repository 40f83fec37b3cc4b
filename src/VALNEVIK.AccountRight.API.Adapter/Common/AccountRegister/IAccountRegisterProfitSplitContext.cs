using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    /// <summary>
    /// What the account register's profit split reads from the company file: the current earnings account, the
    /// profit splits and their allocations.
    /// </summary>
    public interface IAccountRegisterProfitSplitContext
    {
        /// <summary>
        /// Null when the company file has no current earnings default account setting.
        /// </summary>
        int? CurrentEarningsAcountId { get; }

        IList<ProfitSplitDto> ProfitSplits { get; }

        IList<ProfitSplitAllocationDto> ProfitSplitAllocations { get; }
    }
}
