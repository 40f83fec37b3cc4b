/*
 * Serves credit refunds through the version 2 API. It wires a query helper, a command helper with
 * its own new CommandContext, an XPS dispatcher and a CreditRefundXpsCreator into
 * XpsDocumentRepositoryBase4 under the Sales form category.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CreditRefundRepository : XpsDocumentRepositoryBase4<CreditRefund, IPayRefundEventService, IPayRefundEvent>, IGetDocument<IApiCompanyFile>
    {
        public CreditRefundRepository(IApiRequestLogWriter requestLogWriter)
            : base(new CreditRefundRepositoryQueryHelperEx(requestLogWriter),
                new CreditRefundRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter,
                new XpsCreationDispatcher(),
                new CreditRefundXpsCreator(new FormDataModelFactoryHelper(), requestLogWriter),
                FormCategories.Sales)
        { }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Asks the base GetXps for exactly one copy of the record, using the credit refund
            // form sub-category and template type.
            return GetXps(context, id, uri, 1, FormSubCategories.CreditRefund, FormTemplateType.CreditRefund);
        }

    }
}
