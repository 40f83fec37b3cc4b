/*
 * Serves item-layout quotes through QuoteRepositoryBase. It tags the base with
 * FormInvoiceType.Item and renders documents with the item layout, form subcategory and template.
 * The public constructor builds the query helper and command helper from the same log writer, and
 * the private constructor forwards them with the fixed item form type.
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
    public class QuoteItemRepository : QuoteRepositoryBase<QuoteItem>
    {
        /// <summary>
        /// Each repository gets a new CommandContext, which goes to its own command helper.
        /// </summary>
        public QuoteItemRepository(IApiRequestLogWriter requestLogWriter) : this(
            new QuoteItemRepositoryQueryHelperEx(requestLogWriter),
            new QuoteItemRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        private QuoteItemRepository(IQueryHelperEx<QuoteItem> queryHelper,
            IRepositoryCommandHelper4<ISaleQuote, QuoteItem, ISaleQuoteService> commandHelper,
            IApiRequestLogWriter requestLogWriter) : base(
            queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Item)
        {
        }

        /// <summary>
        /// The three item selectors passed to GetXps must agree. Mixing in a service value would
        /// pair an item quote with the wrong layout, form or template.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri, InvoiceLayoutType.Item,
                FormSubCategories.ItemForm, FormTemplateType.Item);
        }
    }
}
