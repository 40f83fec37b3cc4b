/*
 * Holds a single integer count read back from a query.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class JournalTransactionHistoryCountDto
    {
        public int Count { get; set; }
    }
}
