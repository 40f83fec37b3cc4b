// Stand-in for Huxley's bank feed enumerations: the status of a bank feed transaction.
namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    /// <summary>The status of a bank feed transaction.</summary>
    public enum FeedTransactionStatus
    {
        New = 1,
        Reconciled = 2,
        Discarded = 3
    }
}
