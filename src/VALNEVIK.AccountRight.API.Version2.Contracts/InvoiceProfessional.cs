namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A professional invoice: an invoice whose lines are dated charges to accounts.
    /// </summary>
    public class InvoiceProfessional : InvoiceWithLines<InvoiceProfessionalLine>
    {

    }
}
