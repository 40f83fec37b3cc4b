using System;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using PurchaseLayoutType = VALNEVIK.Huxley.API.Entities.PurchaseLayoutType;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract partial class PurchaseOrderRepositoryBase<TApiEntity>
    {
        /// <summary>
        /// The form document of the order, printed with the sub-category's base template when the company file names none
        /// (a base template's number is its sub-category's).
        /// </summary>
        protected byte[] GetXps(Core.Interfaces.IApiCompanyFile context, Guid id, Uri uri, PurchaseLayoutType layoutType, FormSubCategories formSubcategory)
        {
            // The cast goes through int because the two enums are matched by number. Renumbering
            // either enum changes which template is used as the fallback.
            return GetXps(context, id, uri, layoutType, formSubcategory, (FormTemplateType)(int)formSubcategory);
        }
    }
}
