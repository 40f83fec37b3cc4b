/*
 * Repository for service-layout purchase orders. It gives the base repository a query helper and a
 * multi-currency command helper that share one request log writer. It also creates a new
 * CommandContext for each repository instance and tags the repository with the Service purchase
 * form type. Printed documents are produced through the service purchase layout and template.
 */
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using System;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderServiceRepository : PurchaseOrderRepositoryBase<PurchaseOrderService>
    {
        public PurchaseOrderServiceRepository(IApiRequestLogWriter requestLogWriter, IMultiCurrencyHelper multiCurrencyHelper)
            : base(new PurchaseOrderServiceRepositoryQueryHelperEx(requestLogWriter),
                new PurchaseOrderServiceRepositoryCommandHelper(requestLogWriter, new CommandContext(), multiCurrencyHelper), requestLogWriter, FormPurchaseType.Service)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Passes the service purchase layout, the sales-orders form subcategory and the
            // service purchase order template, with null as the final argument.
            return GetXps(context, id, uri, Huxley.API.Entities.PurchaseLayoutType.ServicePurchase, FormSubCategories.SalesOrders, FormTemplateType.ServicePurchaseOrder, null);
        }
    }
}
