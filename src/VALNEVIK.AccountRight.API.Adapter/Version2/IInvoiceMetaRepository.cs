namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The repository of invoices with their company's details and generic lines.
    /// </summary>
    public interface IInvoiceMetaRepository
    {
    }
}
