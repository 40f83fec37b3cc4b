/*
 * Binds the order query helper base to Order, OrderDto and OrderLineDto, adding nothing beyond
 * passing the request log writer to the base.
 */
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class OrderRepositoryQueryHelperEx : OrderRepositoryQueryHelperBaseEx<Order, OrderDto, OrderLineDto>
    {
        public OrderRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }
    }
}
