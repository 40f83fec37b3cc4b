/*
 * Repository for service-layout sale orders. The public constructor builds a query helper and a
 * command helper that share the one request log writer, with a new CommandContext for the command
 * side. It passes FormInvoiceType.Service to the shared order repository base. GetDocument renders
 * an order through the base GetXps, using the service invoice layout, the header/footer form
 * subcategory and the Invoice_Service form template.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using System;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using InvoiceLayoutType = VALNEVIK.Huxley.API.Entities.InvoiceLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class OrderServiceRepository : OrderRepositoryBase<Contracts.OrderService>
    {
        public OrderServiceRepository(IApiRequestLogWriter requestLogWriter, IMultiCurrencyHelper multiCurrencyHelper)
            : this(new OrderServiceRepositoryQueryHelperEx(requestLogWriter), new OrderServiceRepositoryCommandHelper(requestLogWriter, new CommandContext(), multiCurrencyHelper), requestLogWriter)
        {
        }

        /// <summary>
        /// Kept private so the only way to build one is with the concrete service helpers from the
        /// public constructor.
        /// </summary>
        private OrderServiceRepository(IQueryHelperEx<Contracts.OrderService> queryHelper,
            IRepositoryCommandHelper4<ISaleOrder, Contracts.OrderService, ISaleOrderService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Service)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // The final null argument is passed as is to GetXps.
            return GetXps(context, id, uri, InvoiceLayoutType.Service, FormSubCategories.HeaderFooter, FormTemplateType.Invoice_Service, null);
        }
    }
}
