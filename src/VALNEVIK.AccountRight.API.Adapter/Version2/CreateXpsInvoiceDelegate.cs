using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Creates the Xps data of a form: the form of <see cref="IXpsCreator.CreateXps"/>, run by the <see cref="IXpsCreationDispatcher"/>.
    /// </summary>
    public delegate byte[] CreateXpsInvoiceDelegate(string suppliedTemplateName, string contactTemplateName,
        FormCategories formCategory, FormSubCategories formSubcategory, FormTemplateType defaultTemplate,
        ICompanyFile cf, int recordId, System.Guid uid);
}
