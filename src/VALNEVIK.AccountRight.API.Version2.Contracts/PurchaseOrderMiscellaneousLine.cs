namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a miscellaneous purchase order: an amount to an account.
    /// </summary>
    public class PurchaseOrderMiscellaneousLine : OrderLine
    {
        public AccountLink Account { get; set; }
    }
}
