namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order of the item layout: its lines sell items, in any currency.
    /// </summary>
    public class OrderItem : OrderWithMultiCurrencySupport<OrderItemLine>
    {
    }
}
