/*
 * Repository for miscellaneous-layout sale orders. It is wired to a query helper and a command
 * helper, and a fresh CommandContext is created for each repository instance. The base is told to
 * use the standard invoice form type. Requests for a rendered document are rejected for this
 * resource.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class OrderMiscellaneousRepository : OrderRepositoryBase<OrderMiscellaneous>
    {
        public OrderMiscellaneousRepository(IApiRequestLogWriter requestLogWriter)
            :this(
                new OrderMiscellaneousRepositoryQueryHelperEx(requestLogWriter),
                new OrderMiscellaneousRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter)
        {
        }

        /// <summary>
        /// Receives the helpers either from the public constructor or from another caller that
        /// supplies its own.
        /// </summary>
        private OrderMiscellaneousRepository(Common.IQueryHelperEx<OrderMiscellaneous> queryHelper, Common.IRepositoryCommandHelper4<Huxley.API.Entities.ISaleOrder, OrderMiscellaneous, Huxley.API.Services.Entities.ISaleOrderService> commandHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.StandardInvoice)
        {
        }

        /// <summary>
        /// Always throws, so no printed document is produced for this order layout.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, System.Guid id, System.Uri uri)
        {
            throw new ResourceNotSupportedException();
        }
    }
}
