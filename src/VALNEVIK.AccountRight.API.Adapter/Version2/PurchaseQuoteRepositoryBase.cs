/*
 * Shared base for the purchase quote repositories. It fixes the XPS pipeline to a purchase XPS
 * creator set for Quote status and the StatementsADCGRV form category. Subclasses provide the
 * query helper, command helper and purchase type. Its GetXps overload accepts a typed layout and
 * converts it to the integer form the base rendering method takes.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Adapter.Common;
using  VALNEVIK.Huxley.API.Entities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Core.Interfaces;

using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract class PurchaseQuoteRepositoryBase<TQuote>
        : XpsDocumentRepositoryBase4<TQuote, IPurchaseEventService, IPurchaseEvent>, IGetDocument<IApiCompanyFile>
        where TQuote : class, IEntityUid
    {
        protected PurchaseQuoteRepositoryBase(IQueryHelperEx<TQuote> queryHelper, IRepositoryCommandHelper4<IPurchaseEvent, TQuote,  IPurchaseEventService> commandHelper, IApiRequestLogWriter requestLogWriter, FormPurchaseType formInvoiceType)
            : base(queryHelper, commandHelper, requestLogWriter, new XpsCreationDispatcher(), new PurchaseXpsCreator(new FormDataModelFactoryHelper(), FormPurchaseStatus.Quote, formInvoiceType, requestLogWriter), FormCategories.StatementsADCGRV)
        {
        }

        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, PurchaseLayoutType layoutType,
            FormSubCategories formSubcategory, FormTemplateType defaultTemplate)
        {
            // The layout enum is passed as its underlying integer value, so the base method
            // receives a number rather than a PurchaseLayoutType.
            return base.GetXps(context, id, uri, (int)layoutType, formSubcategory, defaultTemplate);
        }
    }
}
