namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a service order: a charge to an account.
    /// </summary>
    public class OrderServiceLine : OrderLine
    {
        public AccountLink Account { get; set; }
    }
}
