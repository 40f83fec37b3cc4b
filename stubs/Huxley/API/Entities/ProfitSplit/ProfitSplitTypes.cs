// Stand-in for Huxley's profit split enumerations: how a profit is split and how an allocation is given.
namespace VALNEVIK.Huxley.API.Entities.ProfitSplit
{
    /// <summary>How a company's profit is split (ProfitSplit.CompanyType).</summary>
    public enum ProfitSplitCompanyType
    {
        None = 0,
        Custom = 1,
        FullPath = 2
    }

    /// <summary>How an allocation of a profit split is given (ProfitSplitAllocation.AllocationType).</summary>
    public enum ProfitSplitAllocationType
    {
        Percentage = 1,
        FixedAmount = 2
    }
}
