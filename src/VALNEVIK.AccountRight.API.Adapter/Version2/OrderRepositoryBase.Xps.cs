using System;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract partial class OrderRepositoryBase<TApiEntity>
    {
        /// <summary>
        /// The order's form document, with the arguments named as the professional order repository names them.
        /// </summary>
        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, InvoiceLayoutType invoiceLayoutType, FormSubCategories formSubCategories, FormTemplateType formTemplateType)
            => GetXps(context, id, uri, invoiceLayoutType, formSubCategories, formTemplateType, null);
    }
}
