namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An item invoice: an invoice whose lines sell items.
    /// </summary>
    public class InvoiceItem : InvoiceWithLines<InvoiceItemLine>
    {

    }
}
