using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The repository of invoices of every layout.
    /// </summary>
    public interface IInvoiceRepository : IReadableRepository<IApiCompanyFile, Invoice, string>
    {
    }
}
