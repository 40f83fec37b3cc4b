using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Provides methods for creating XPS objects
    /// </summary>
    public interface IXpsCreationDispatcher
    {
        /// <summary>
        /// Creates the Xps data
        /// </summary>
        /// <param name="creatorDelegate">The XPS creator delegate</param>
        /// <param name="suppliedTemplateName">Name of the supplied template</param>
        /// <param name="contactTemplateName">Name of the contact template</param>
        /// <param name="formCategory">The form category</param>
        /// <param name="formSubcategory">The form subcategory</param>
        /// <param name="defaultTemplate">Default template type</param>
        /// <param name="cf">The licensed company</param>
        /// <param name="invoiceRecordId">The custom invoice for which Xps is being created</param>
        /// <param name="uid">The uid.</param>
        /// <param name="RequestLogWriter">The API Request Log Writer.</param>
        /// <returns></returns>
        byte[] CreateXps(CreateXpsInvoiceDelegate creatorDelegate, string suppliedTemplateName, string contactTemplateName,
                                FormCategories formCategory, FormSubCategories formSubcategory, FormTemplateType defaultTemplate,
                                ICompanyFile cf, int invoiceRecordId, System.Guid uid, IApiRequestLogWriter RequestLogWriter);
    }
}
