/*
 * Gives read access to purchase order reversal info by handing the base repository a
 * PurchaseOrderReverseInfoQueryHelperEx built with the shared request log writer.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderReverseInfoRepository: ReadableRepositoryEx<PurchaseOrderReverseInfo>
    {
        public PurchaseOrderReverseInfoRepository(IApiRequestLogWriter requestLogWriter) : base(new PurchaseOrderReverseInfoQueryHelperEx(requestLogWriter), requestLogWriter) { }
    }
}
