/*
 * How category tracking applies; None is 0, the default.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum CategoryTracking
    {
        None,
        Optional,
        RequiredForAllTransactions
    }
}
