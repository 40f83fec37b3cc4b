namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The credit terms of a sale quote, as those of an invoice.
    /// </summary>
    public class QuoteTerms : InvoiceTerms
    {
    }
}
