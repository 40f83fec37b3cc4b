/*
 * Holds a single integer count, read and set through one property.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class JournalTransactionCountDto
    {
        public int Count { get; set; }
    }
}
