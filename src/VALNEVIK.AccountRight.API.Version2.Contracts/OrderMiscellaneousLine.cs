namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a miscellaneous order: a charge to an account.
    /// </summary>
    public class OrderMiscellaneousLine : OrderLine
    {
        public AccountLink Account { get; set; }
    }
}
