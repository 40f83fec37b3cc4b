namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order of the service layout: its lines charge to accounts, in any currency.
    /// </summary>
    public class OrderService : OrderWithMultiCurrencySupport<OrderServiceLine>
    {
    }
}
