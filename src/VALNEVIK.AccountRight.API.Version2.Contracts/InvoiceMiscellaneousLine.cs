namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a miscellaneous invoice: a charge to an account.
    /// </summary>
    public class InvoiceMiscellaneousLine : InvoiceLine
    {
        public AccountLink Account { get; set; }
    }
}
