/*
 * Repository for professional-layout sales quotes. Its public constructor builds the
 * QuoteProfessional query and command helpers from one log writer and a new CommandContext. It
 * passes FormInvoiceType.Professional to the quote base. GetDocument renders one quote by id as
 * XPS bytes.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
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
    public class QuoteProfessionalRepository : QuoteRepositoryBase<QuoteProfessional>
    {
        public QuoteProfessionalRepository(IApiRequestLogWriter requestLogWriter) :
            this(new QuoteProfessionalRepositoryQueryHelperEx(requestLogWriter), 
                new QuoteProfessionalRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Private, so it is reached only through the public constructor above, which supplies
        /// helpers for the same entity type.
        /// </summary>
        private QuoteProfessionalRepository(IQueryHelperEx<QuoteProfessional> queryHelper,
            IRepositoryCommandHelper4<ISaleQuote, QuoteProfessional, ISaleQuoteService> commandHelper,
            IApiRequestLogWriter requestLogWriter) :
            base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Professional)
        {
        }

        /// <summary>
        /// Fixes the service layout, the SalesQuote subcategory and FormServiceQuote as the default
        /// template for every quote this repository renders.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri, InvoiceLayoutType.Service, FormSubCategories.SalesQuote,
                FormTemplateType.FormServiceQuote);
        }
    }
}
