/*
 * Provides read access to API Invoice resources by pairing the generic ReadableRepositoryEx with
 * an InvoiceRepositoryQueryHelperEx, with the same log writer passed to both.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceRepository : ReadableRepositoryEx<Invoice>, IInvoiceRepository
    {
        /// <summary>
        /// Initializes a new instance of the InvoiceRepository class.
        /// </summary>
        public InvoiceRepository(IApiRequestLogWriter requestLogWriter) :
            base(new InvoiceRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
