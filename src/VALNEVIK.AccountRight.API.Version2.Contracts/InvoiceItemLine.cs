namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an item invoice.
    /// </summary>
    public class InvoiceItemLine : InvoiceLine
    {

    }
}
