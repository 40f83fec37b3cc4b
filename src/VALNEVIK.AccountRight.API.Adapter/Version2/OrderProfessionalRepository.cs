/*
 * Serves professional-layout sale orders by supplying professional query and command helpers to
 * the shared order repository base and rendering order documents with the professional form
 * template. The public constructor builds both helpers around one request log writer and a new
 * CommandContext. It then chains to the private constructor, which passes
 * FormInvoiceType.Professional to the base.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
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
    public class OrderProfessionalRepository : OrderRepositoryBase<OrderProfessional>
    {
        public OrderProfessionalRepository(IApiRequestLogWriter requestLogWriter) :
            this(
                new OrderProfessionalRepositoryQueryHelperEx(requestLogWriter),
                new OrderProfessionalRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter
            )
        {
        }

        private OrderProfessionalRepository(
            IQueryHelperEx<OrderProfessional> queryHelper,
            IRepositoryCommandHelper4<ISaleOrder, OrderProfessional, ISaleOrderService> commandHelper,
            IApiRequestLogWriter requestLogWriter
        ) : base(
            queryHelper,
            commandHelper,
            requestLogWriter,
            FormInvoiceType.Professional
        )
        {
        }

        public override byte[] GetDocument(
            IApiCompanyFile context,
            Guid id,
            Uri uri)
        {
            // Renders the order with this id through the base GetXps, using the Professional
            // invoice layout, the Order form subcategory and the SaleOrderProfessional template,
            // and returns the bytes that GetXps produces unchanged.
            var xps = GetXps(
                context: context,
                id: id,
                uri: uri,
                invoiceLayoutType: InvoiceLayoutType.Professional,
                formSubCategories: FormSubCategories.Order,
                formTemplateType: FormTemplateType.SaleOrderProfessional
            );

            return xps;
        }
    }
}
