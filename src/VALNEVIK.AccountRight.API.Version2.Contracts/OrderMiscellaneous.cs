namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order of the miscellaneous layout: its lines are charges to accounts.
    /// </summary>
    public class OrderMiscellaneous : OrderWithLines<OrderMiscellaneousLine>
    {
    }
}
