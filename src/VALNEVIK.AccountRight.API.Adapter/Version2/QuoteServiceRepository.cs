/*
 * Serves service-layout quotes through QuoteRepositoryBase. It mirrors the item quote repository
 * but passes FormInvoiceType.Service to the base and the service layout, form subcategory and
 * template to GetXps. The public constructor creates both helpers around one log writer and a new
 * CommandContext, then chains to the private constructor, which fixes the form type.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using InvoiceLayoutType = VALNEVIK.Huxley.API.Entities.InvoiceLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class QuoteServiceRepository : QuoteRepositoryBase<QuoteService>
    {
        public QuoteServiceRepository(IApiRequestLogWriter requestLogWriter) : this(
            new QuoteServiceRepositoryQueryHelperEx(requestLogWriter),
            new QuoteServiceRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// The form type is written fully qualified, while the layout and template types use
        /// aliases from the using directives.
        /// </summary>
        private QuoteServiceRepository(IQueryHelperEx<QuoteService> queryHelper,
            IRepositoryCommandHelper4<ISaleQuote, QuoteService, ISaleQuoteService> commandHelper,
            IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter,
            Huxley.RF.API.FormTemplates.Parameters.Invoices.FormInvoiceType.Service)
        {
        }

        /// <summary>
        /// The layout, subcategory and template must all be the service variants to keep a service
        /// quote's document consistent.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri, InvoiceLayoutType.Service, FormSubCategories.ServiceForm,
                FormTemplateType.Service);
        }
    }
}
