/*
 * Repository for miscellaneous purchase orders. It plugs its own query helper, plus a command
 * helper built with a fresh CommandContext, into the shared purchase order base and passes the
 * default FormPurchaseType.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderMiscellaneousRepository : PurchaseOrderRepositoryBase<PurchaseOrderMiscellaneous>
    {
        public PurchaseOrderMiscellaneousRepository(IApiRequestLogWriter requestLogWriter) : base(new PurchaseOrderMiscellaneousRepositoryQueryHelperEx(requestLogWriter), 
            new PurchaseOrderMiscellaneousRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter, default(FormPurchaseType))
        {
        }

        /// <summary>
        /// Document output isn't offered for this order type: every call throws
        /// ResourceNotSupportedException, whatever the arguments.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            throw new ResourceNotSupportedException();
        }
    }
}
