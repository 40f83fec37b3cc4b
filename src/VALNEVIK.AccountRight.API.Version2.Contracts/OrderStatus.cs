/*
 * Whether an order is still open or has been closed.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum OrderStatus
    {
        Open,
        Closed
    }
}
