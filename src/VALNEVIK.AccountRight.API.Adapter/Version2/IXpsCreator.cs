using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Provides methods for creating XPS objects
    /// </summary>
    public interface IXpsCreator
    {
        /// <summary>
        /// Creates the Xps data
        /// </summary>
        /// <param name="suppliedTemplateName">Name of the supplied template</param>
        /// <param name="contactTemplateName">Name of the contact template</param>
        /// <param name="formCategory">The form category</param>
        /// <param name="formSubcategory">The form subcategory</param>
        /// <param name="defaultTemplate">Default template type</param>
        /// <param name="cf">The licensed company</param>
        /// <param name="recordId">The custom invoice/bill for which Xps is being created</param>
        /// <param name="uid">The UID of the Invoice/bill</param>
        /// <returns></returns>
        byte[] CreateXps(string suppliedTemplateName, string contactTemplateName,
                                FormCategories formCategory, FormSubCategories formSubcategory, FormTemplateType defaultTemplate,
                                ICompanyFile cf, int recordId, System.Guid uid);
    }
}
