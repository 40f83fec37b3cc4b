namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order of the time billing layout: its lines bill hours of activities or units of items.
    /// </summary>
    public class OrderTimeBilling : OrderWithLines<OrderTimeBillingLine>
    {
    }
}
