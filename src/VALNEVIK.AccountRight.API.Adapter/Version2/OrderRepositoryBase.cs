/*
 * Sale-order repositories derive from this generic base, which hands the inherited XPS document
 * repository a new dispatcher and a sale XPS creator. Each derived class supplies only the query
 * and command helpers, the log writer and its invoice form type; printing then goes through the
 * base GetXps.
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
    public abstract partial class OrderRepositoryBase<TApiEntity> : XpsDocumentRepositoryBase4<TApiEntity, ISaleOrderService, ISaleOrder>, IGetDocument<IApiCompanyFile>
        where TApiEntity : class, IEntityUid
    {
        /// <summary>
        /// Every instance builds its own creator for filled forms of the given invoice type, under
        /// the debits category, and passes false to the base.
        /// </summary>
        protected OrderRepositoryBase(IQueryHelperEx<TApiEntity> queryHelper, IRepositoryCommandHelper4<ISaleOrder, TApiEntity, ISaleOrderService> commandHelper, IApiRequestLogWriter requestLogWriter, FormInvoiceType formInvoiceType)
            : base(queryHelper, commandHelper, requestLogWriter, new XpsCreationDispatcher(), new SaleXpsCreator(new FormDataModelFactoryHelper(), FormInvoiceStatus.Filled, formInvoiceType, requestLogWriter), FormCategories.Debits, false)
        {

        }

        /// <summary>
        /// The layout enum is cast to its integer value because the base overload takes the layout
        /// as an int.
        /// </summary>
        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, InvoiceLayoutType layoutType, FormSubCategories formSubcategory, FormTemplateType defaultTemplate, ManualResetEvent mre = null) 
            => base.GetXps(context, id, uri, (int)layoutType, formSubcategory, defaultTemplate);
    }
}
