namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order of the professional layout: its lines are dated charges to accounts.
    /// </summary>
    public class OrderProfessional : OrderWithLines<OrderProfessionalLine>
    {
    }
}
