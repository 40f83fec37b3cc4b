/*
 * Exposes invoices with generic lines as a readable repository, with all querying done by
 * InvoiceMetaRepositoryQueryHelperEx.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;

    using SD.LLBLGen.Pro.ORMSupportClasses;

    /// <summary>
    /// Invoice metadata repo
    /// </summary>
    public class InvoiceMetaRepository : ReadableRepositoryEx<InvoiceWithGenericLines<InvoiceLineGeneric>>, IInvoiceMetaRepository
    {
        /// <summary>
        /// The same log writer goes both to the new query helper and to the base repository.
        /// </summary>
        public InvoiceMetaRepository(IApiRequestLogWriter requestLogWriter)
            : base(new InvoiceMetaRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
            // Nothing to do here
        }
    }
}
