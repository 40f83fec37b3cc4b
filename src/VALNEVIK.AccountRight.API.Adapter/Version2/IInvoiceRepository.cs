namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The repository of invoices of every layout.
    /// </summary>
    public interface IInvoiceRepository
    {
    }
}
