/*
 * Ties item orders to the shared order repository base. The public constructor builds the item
 * order query and command helpers around one request log writer, and a document request is
 * answered with the item form settings.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using InvoiceLayoutType = VALNEVIK.Huxley.API.Entities.InvoiceLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The item orders: read, create, update and delete through the item order query and command helpers, and the order's
    /// form document.
    /// </summary>
    public class OrderItemRepository : OrderRepositoryBase<OrderItem>
    {
        /// <summary>
        /// Each repository built through this constructor gets its own new CommandContext, and the
        /// same log writer goes to both helpers and to the base.
        /// </summary>
        public OrderItemRepository(IApiRequestLogWriter requestLogWriter, IMultiCurrencyHelper multiCurrencyHelper)
            : this(new OrderItemRepositoryQueryHelperEx(requestLogWriter), new OrderItemRepositoryCommandHelper(requestLogWriter, new CommandContext(), multiCurrencyHelper), requestLogWriter)
        {
        }

        private OrderItemRepository(IQueryHelperEx<OrderItem> queryHelper,
            IRepositoryCommandHelper4<ISaleOrder, OrderItem, ISaleOrderService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Item)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // The layout, form subcategory and template type are all the item variants, matching
            // the FormInvoiceType.Item passed to the base; the last argument is passed as null.
            return GetXps(context, id, uri, InvoiceLayoutType.Item, FormSubCategories.ItemForm, FormTemplateType.Item, null);
        }
    }
}
