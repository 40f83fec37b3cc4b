/*
 * Specialises the generic purchase order query helper base for PurchaseOrder contracts and their
 * header and line DTO types, and passes the request log writer to it.
 */
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class PurchaseOrderRepositoryQueryHelperEx : PurchaseOrderRepositoryQueryHelperBaseEx<PurchaseOrder, PurchaseOrderDto, PurchaseOrderLineDto>
    {
        public PurchaseOrderRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }
    }
}
