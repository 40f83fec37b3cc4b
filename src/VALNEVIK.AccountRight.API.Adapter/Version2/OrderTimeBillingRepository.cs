/*
 * Repository for time-billing orders that wires a query helper and a command helper into the
 * shared order repository base with the blank service order form, and renders printable documents
 * with the templated service invoice layout.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using System;
using VALNEVIK.Huxley.API.Enums;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using InvoiceLayoutType = VALNEVIK.Huxley.API.Entities.InvoiceLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class OrderTimeBillingRepository : OrderRepositoryBase<OrderTimeBilling>
    {
        /// <summary>
        /// Each repository builds its own helpers, and the command helper gets a fresh
        /// CommandContext.
        /// </summary>
        public OrderTimeBillingRepository(IApiRequestLogWriter requestLogWriter)
            : this(new OrderTimeBillingRepositoryQueryHelperEx(requestLogWriter) as IQueryHelperEx<OrderTimeBilling>,
                new OrderTimeBillingRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        private OrderTimeBillingRepository(IQueryHelperEx<OrderTimeBilling> queryHelper,
            IRepositoryCommandHelper4<ISaleOrder, OrderTimeBilling, ISaleOrderService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.BlankServiceOrder)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Renders the order through the product-invoice layout in the Service form
            // subcategory.
            return GetXps(context, id, uri, InvoiceLayoutType.ProductInvoice, FormSubCategories.Service,
                FormTemplateType.InvoiceTemplated, null);
        }
    }
}
