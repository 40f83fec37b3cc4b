namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A service invoice: an invoice whose lines charge accounts, with units, unit prices and discounts.
    /// </summary>
    public class InvoiceService : InvoiceWithLines<InvoiceServiceLine>
    {

    }
}
