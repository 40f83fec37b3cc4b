/*
 * Base class for sales-quote repositories that render a quote record as an XPS form in the sales
 * category. Its one constructor always wires a new XpsCreationDispatcher and a SaleXpsCreator with
 * FormInvoiceStatus.Open, so quotes are drawn as open documents rather than invoiced ones. It also
 * passes false as the last argument to the base constructor. Derived repositories pick only the
 * invoice type and the layout, subcategory and template for each render.
 */
using System;
using System.Threading;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract class QuoteRepositoryBase<TApiEntity> : XpsDocumentRepositoryBase4<TApiEntity, ISaleQuoteService,ISaleQuote>,
        IGetDocument<IApiCompanyFile>
        where TApiEntity : class, IEntityUid
    {
        protected QuoteRepositoryBase(IQueryHelperEx<TApiEntity> queryHelper,
            IRepositoryCommandHelper4<ISaleQuote, TApiEntity, ISaleQuoteService> commandHelper,
            IApiRequestLogWriter requestLogWriter, FormInvoiceType formInvoiceType) :
            base(queryHelper, commandHelper, requestLogWriter, new XpsCreationDispatcher(),
                new SaleXpsCreator(new FormDataModelFactoryHelper(), FormInvoiceStatus.Open, formInvoiceType, requestLogWriter),
                FormCategories.sales, false)
        {
        }

        /// <summary>
        /// Casts the layout enum to the int that the base GetXps expects and forwards id, uri,
        /// subcategory and default template as given.
        /// </summary>
        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, InvoiceLayoutType layoutType,
            FormSubCategories formSubcategory, FormTemplateType defaultTemplate,  ManualResetEvent mre = null)
        {
            return base.GetXps(context, id, uri, (int) layoutType, formSubcategory, defaultTemplate);
        }
    }
}
