/*
 * A contract for preparing printed forms: it initialises against a company file, lists and picks
 * form templates by category and subcategory, builds form data for a set of print parameters, and
 * creates a workspace view model for one form. GetFormWorkspaceViewModel takes one entry of the
 * dictionary that GetFormData returns, because its key and value types match.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.WorkspaceViewModel;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Reads the form templates and the form data of a company file for the XPS creators.
    /// </summary>
    public interface IFormDataModelFactoryHelper
    {
        void FormDataModelFactoryInitialise(ICompanyFile companyFile);

        List<FormTemplateDefinition> GetBaseFormTemplateDefinitions(FormCategories category, FormSubCategories formSubcategory);

        /// <summary>
        /// Returns the definition, and hands back the custom form template through the out
        /// parameter.
        /// </summary>
        FormTemplateDefinition GetFormTemplateInfo(FormCategories category, FormSubCategories formSubcategory, string formTemplateName, out ICustomForm customFormTemplate);

        IDictionary<FormDataParams, object> GetFormData(FormTemplateDefinition formDefinition, IEnumerable<FormPrintingParams> invoicesParams);

        /// <summary>
        /// Takes a single data entry together with the definition and the custom form, so a caller
        /// printing many forms calls it once per entry.
        /// </summary>
        IFormWorkspaceViewModel GetFormWorkspaceViewModel(FormTemplateDefinition formDefinition,
            ICustomForm customForm, KeyValuePair<FormDataParams, object> formModel, ICompanyFile cf);
    }
}
