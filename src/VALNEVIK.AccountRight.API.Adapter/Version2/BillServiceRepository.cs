/*
 * Repository for service-layout bills. It wires a service query helper and a service command
 * helper, the latter with a new CommandContext, into the shared bill repository base under the
 * BillService form purchase type.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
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
    public class BillServiceRepository : BillRepositoryBase<BillService>
    {
        public BillServiceRepository(IApiRequestLogWriter requestLogWriter)
            : base(
                new BillServiceRepositoryQueryHelperEx(requestLogWriter),
                new BillServiceRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter,
                FormPurchaseType.BillService)
        {}

        /// <summary>
        /// Produces the bill document bytes by delegating to GetXps with the item purchase layout,
        /// the bill XDoc sub-category and the bill form template.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri, PurchaseLayoutType.Item, FormSubCategories.BillXDoc, FormTemplateType.Bill);
        }
    }
}
