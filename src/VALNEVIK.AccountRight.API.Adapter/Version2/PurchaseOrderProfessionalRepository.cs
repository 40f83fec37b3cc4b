/*
 * Exposes professional-layout purchase orders through the base purchase order repository. It pairs
 * a query helper with a command helper built over a new CommandContext, shares one request log
 * writer between them, and passes FormPurchaseType.Professional to the base. Printed documents are
 * rendered with the professional purchase layout and form template.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using PurchaseLayoutType = VALNEVIK.Huxley.API.Entities.PurchaseLayoutType;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderProfessionalRepository :
        PurchaseOrderRepositoryBase<PurchaseOrderProfessional>
    {
        /// <summary>
        /// Each repository instance builds its own helpers and CommandContext.
        /// </summary>
        public PurchaseOrderProfessionalRepository(IApiRequestLogWriter requestLogWriter)
            : base(
                new PurchaseOrderProfessionalRepositoryQueryHelperEx(requestLogWriter),
                new PurchaseOrderProfessionalRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter,
                FormPurchaseType.Professional) { }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Renders the order as XPS using the professional layout, subcategory and template,
            // with null for the final argument.
            return this.GetXps(context, id, uri, PurchaseLayoutType.Professional, FormSubCategories.PurchaseProfessional, FormTemplateType.PurchaseOrderProf, null);
        }
    }
}
