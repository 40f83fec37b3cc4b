/*
 * Repository for time-billing sales quotes. Its public constructor builds the QuoteTimeBilling
 * query and command helpers from one log writer and a new CommandContext. It hands
 * FormInvoiceType.TimeBilling to the quote base. GetDocument renders one quote by id as XPS bytes.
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
    public class QuoteTimeBillingRepository : QuoteRepositoryBase<QuoteTimeBilling>
    {
        public QuoteTimeBillingRepository(IApiRequestLogWriter requestLogWriter) :
            this(new QuoteTimeBillingRepositoryQueryHelperEx(requestLogWriter), 
                new QuoteTimeBillingRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Private, so it is reached only through the public constructor above, which pairs helpers
        /// for the same entity type.
        /// </summary>
        private QuoteTimeBillingRepository(IQueryHelperEx<QuoteTimeBilling> queryHelper,
            IRepositoryCommandHelper4<ISaleQuote, QuoteTimeBilling, ISaleQuoteService> commandHelper,
            IApiRequestLogWriter requestLogWriter) :
            base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.TimeBilling)
        {
        }

        /// <summary>
        /// Fixes the time-billing layout, the SalesTimeBillingQuote subcategory and
        /// FormTimeBillingQuote as the default template for each render.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri, InvoiceLayoutType.TimeBilling, FormSubCategories.SalesTimeBillingQuote,
                FormTemplateType.FormTimeBillingQuote);
        }
    }
}
