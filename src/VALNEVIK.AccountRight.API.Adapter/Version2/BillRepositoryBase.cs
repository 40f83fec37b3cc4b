/*
 * Gives bill repositories a shared base that adds purchase-document rendering to the XPS document
 * repository and exposes bill-typed XPS retrieval. Subclasses pass their query and command helpers
 * and a purchase form type. The constructor uses that form type to build a purchase XPS creator.
 * GetXps takes the purchase layout enum and casts it to the int the base method expects.
 */
using System;
using System.Threading;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract class BillRepositoryBase<TApiEntity>
        : XpsDocumentRepositoryBase2<TApiEntity, IPurchaseEventServiceLocalTax, IPurchaseEvent>
       , IGetDocument<IApiCompanyFile>
        where TApiEntity : class, IEntityUid
    {
        /// <summary>
        /// Each instance builds its own dispatcher and creator. The creator is fixed to the
        /// Original form status, and forms are filed under the Purchases category.
        /// </summary>
        protected BillRepositoryBase(IQueryHelperEx<TApiEntity> queryHelper,
            IRepositoryCommandHelper2<IPurchaseEvent, TApiEntity, IPurchaseEventServiceLocalTax> commandHelper,
            IApiRequestLogWriter requestLogWriter, FormPurchaseType formPurchaseType)
            : base(queryHelper, commandHelper, requestLogWriter, new XpsCreationDispatcher(),
                   new PurchaseXpsCreator(new FormDataModelFactoryHelper(), FormPurchaseStatus.Original, formPurchaseType, requestLogWriter),
                   FormCategories.Purchases)
        { }

        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, PurchaseLayoutType layoutType, FormSubCategories formSubcategory, FormTemplateType defaultTemplate, ManualResetEvent mre = null)
        {
            return base.GetXps(context, id, uri, (int)layoutType, formSubcategory, defaultTemplate);
        }
    }
}
