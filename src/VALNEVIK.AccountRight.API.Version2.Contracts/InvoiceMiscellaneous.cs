namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A miscellaneous invoice: an invoice whose lines are charges to accounts.
    /// </summary>
    public class InvoiceMiscellaneous : InvoiceWithLines<InvoiceMiscellaneousLine>
    {

    }
}
