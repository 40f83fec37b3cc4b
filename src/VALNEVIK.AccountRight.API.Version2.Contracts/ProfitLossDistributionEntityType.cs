/*
 * The entity setting that ProfitLossDistribution.Entity holds: None, Custom or FullPath.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ProfitLossDistributionEntityType
    {
        None,
        Custom,
        FullPath
    }
}
