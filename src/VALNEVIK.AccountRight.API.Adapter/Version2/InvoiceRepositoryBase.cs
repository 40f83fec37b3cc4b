/*
 * Base class for invoice-type sale repositories that fetch a sale event record and render it as an
 * XPS form in the sales form category. A concrete repository can pass its own dispatcher and
 * creator to the first constructor. It can instead use the shorter constructor, which wires a new
 * XpsCreationDispatcher and a SaleXpsCreator set to invoiced status for the given invoice type.
 * Derived classes then call GetXps with a typed layout, a subcategory and a default template.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract class InvoiceRepositoryBase<TInvoice> : XpsDocumentRepositoryBase4<TInvoice,
        ISaleEventServiceLocalTax,ISaleEvent>, IGetDocument<IApiCompanyFile>
        where TInvoice : class, IEntityUid
    {
        protected InvoiceRepositoryBase(IQueryHelperEx<TInvoice> queryHelper,
            IRepositoryCommandHelper4<ISaleEvent, TInvoice, ISaleEventServiceLocalTax> commandHelper,
            IApiRequestLogWriter requestLogWriter, IXpsCreationDispatcher xpsCreationDispatcher, IXpsCreator xpsCreator)
            : base(queryHelper, commandHelper, requestLogWriter, xpsCreationDispatcher, xpsCreator,
                FormCategories.sales)
        {
        }

        /// <summary>
        /// The creator built here renders with FormInvoiceStatus.Invoiced, where the quote base
        /// uses Open. formInvoiceType is handed to the creator unchanged.
        /// </summary>
        protected InvoiceRepositoryBase(IQueryHelperEx<TInvoice> queryHelper,
            IRepositoryCommandHelper4<ISaleEvent, TInvoice, ISaleEventServiceLocalTax> commandHelper,
            IApiRequestLogWriter requestLogWriter, FormInvoiceType formInvoiceType)
            : this(queryHelper, commandHelper, requestLogWriter, new XpsCreationDispatcher(),
                new SaleXpsCreator(new FormDataModelFactoryHelper(), FormInvoiceStatus.Invoiced, formInvoiceType, requestLogWriter))
        {
        }

        /// <summary>
        /// The base GetXps takes the layout as an int, so this wrapper casts the enum and passes
        /// the other arguments on as given.
        /// </summary>
        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, InvoiceLayoutType layoutType, FormSubCategories formSubcategory, FormTemplateType defaultTemplate)
        {
            return base.GetXps(context, id, uri, (int) layoutType, formSubcategory, defaultTemplate);
        }
    }
}
