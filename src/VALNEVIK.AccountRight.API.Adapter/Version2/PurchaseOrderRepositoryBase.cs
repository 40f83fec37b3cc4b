/*
 * Shared base for purchase order repositories that also render XPS form documents: the constructor
 * fixes how documents are rendered, and GetXps accepts a typed layout before delegating to the
 * general document base.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using System.Threading;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using PurchaseLayoutType = VALNEVIK.Huxley.API.Entities.PurchaseLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract partial class PurchaseOrderRepositoryBase<TApiEntity> :
        XpsDocumentRepositoryBase4<TApiEntity, IPurchaseOrderService, IPurchaseOrder>,
        IGetDocument<IApiCompanyFile> where TApiEntity : class, IEntityUid
    {
        /// <summary>
        /// Subclasses choose only the query helper, command helper and FormPurchaseType; the
        /// dispatcher, a PurchaseXpsCreator covering all purchase statuses, and the Invoices form
        /// category are fixed here.
        /// </summary>
        protected PurchaseOrderRepositoryBase(IQueryHelperEx<TApiEntity> queryHelper, IRepositoryCommandHelper4<IPurchaseOrder, TApiEntity, IPurchaseOrderService> commandHelper, IApiRequestLogWriter requestLogWriter, FormPurchaseType formPurchaseType)
            : base(queryHelper, commandHelper, requestLogWriter, new XpsCreationDispatcher(), new PurchaseXpsCreator(new FormDataModelFactoryHelper(), FormPurchaseStatus.AllPurchases, formPurchaseType, requestLogWriter), FormCategories.Invoices)
        {
        }

        protected byte[] GetXps(IApiCompanyFile context, System.Guid id, System.Uri uri,
            PurchaseLayoutType layoutType, FormSubCategories formSubcategory, FormTemplateType defaultTemplate, ManualResetEvent mre = null)
        {
            // The base overload takes the layout as an int, so the enum is cast to its underlying
            // number; context, id, uri, subcategory and default template pass through unchanged.
            return base.GetXps(context, id, uri, (int)layoutType, formSubcategory, defaultTemplate);
        }
    }
}
