namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A time billing invoice: an invoice whose lines bill hours of activities or units of items.
    /// </summary>
    public class InvoiceTimeBilling : InvoiceWithLines<InvoiceTimeBillingLine>
    {

    }
}
