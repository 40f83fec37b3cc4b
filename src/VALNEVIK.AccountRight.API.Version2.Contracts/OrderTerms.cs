namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The credit terms of a sale order, as those of an invoice.
    /// </summary>
    public class OrderTerms : InvoiceTerms
    {
    }
}
