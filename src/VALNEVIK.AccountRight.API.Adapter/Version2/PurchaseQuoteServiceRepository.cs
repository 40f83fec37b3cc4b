/*
 * Renders service-layout purchase quotes as XPS documents. Construction pairs the generic quote
 * query helper with the ServiceQuote purchase type in the shared base. GetDocument passes the
 * service layout, subcategory and default template to the rendering call.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Core.Interfaces;

using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using System;
using PurchaseLayoutType = VALNEVIK.Huxley.API.Entities.PurchaseLayoutType;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseQuoteServiceRepository : PurchaseQuoteRepositoryBase<PurchaseQuoteService>
    {
        public PurchaseQuoteServiceRepository(IApiRequestLogWriter requestLogWriter) : base(
            new PurchaseQuoteRepositoryQueryHelperEx<PurchaseQuoteService>(requestLogWriter), null, requestLogWriter,
            FormPurchaseType.ServiceQuote)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // These values must line up with the ServiceQuote type given in the constructor,
            // following the pattern of the item and professional quote repositories.
            return
                GetXps(context, id, uri, PurchaseLayoutType.Service, FormSubCategories.PurchaseQuoteService,
                    FormTemplateType.PurchaseQuoteService);
        }
    }
}
