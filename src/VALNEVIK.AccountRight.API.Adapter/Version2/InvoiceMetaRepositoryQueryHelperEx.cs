/*
 * Reads invoices whose lines are generic invoice lines, and tells the inherited query logic that
 * these invoices use the service invoice layout.
 */
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class InvoiceMetaRepositoryQueryHelperEx : InvoiceMetaRepositoryQueryHelperBaseEx
        <InvoiceWithGenericLines<InvoiceLineGeneric>, InvoiceLineGeneric>
    {
        public InvoiceMetaRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// The base query helper takes this value as the layout type for the invoices it reads.
        /// </summary>
        protected override InvoiceLayoutType? InvoiceType { get { return InvoiceLayoutType.ServiceInvoice; } }
    }
}
