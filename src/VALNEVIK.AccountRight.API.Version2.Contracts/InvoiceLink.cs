namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to an invoice (a sale).
    /// </summary>
    public class InvoiceLink : BaseLink
    {
        public string Number { get; set; }
    }
}
