/*
 * Supplies form templates, custom forms and print data to the API by delegating to
 * FormWorkspaceHelper and FormTemplateHelper. FormDataModelFactoryInitialise must be called first.
 * It creates the data context every other method passes on, and sets the static
 * RFResourcesProductInfo.Current to the file's product profile. The template lookups wrap the
 * category, subcategory and optional template name in one-item metadata lists, because the helpers
 * take collections.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.Core.Models;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.WorkspaceViewModel;
using VALNEVIK.Huxley.RF.Forms;
using VALNEVIK.Huxley.RF.Forms.Forms;
using VALNEVIK.Huxley.RF.Resources.Utilities;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class FormDataModelFactoryHelper: IFormDataModelFactoryHelper
    {
        /// <summary>
        /// Null until FormDataModelFactoryInitialise runs; each later call passes it to the
        /// helpers.
        /// </summary>
        private ApiRfCompanyDataContext _serviceContext;
        
        public void FormDataModelFactoryInitialise(ICompanyFile companyFile)
        {
            _serviceContext = new ApiRfCompanyDataContext(companyFile);
            // A static setting, so it affects every user of RFResourcesProductInfo, not just this
            // instance.
            RFResourcesProductInfo.Current = companyFile.ProductProfile;
        }

        public ICustomForm GetCustomForm(FormTemplateDefinition formDefinition)
        {          
            return FormWorkspaceHelper.GetCustomForm(_serviceContext, formDefinition);
        }

        public IDictionary<FormDataParams, object> GetFormData(FormTemplateDefinition formDefinition, IEnumerable<FormPrintingParams> invoicesParams)
        {            
            return FormWorkspaceHelper.GetFormData(_serviceContext, formDefinition, invoicesParams);
        }

        /// <summary>
        /// Builds a new FormTemplateHelper on each call over the shared context and copies the
        /// result into a list.
        /// </summary>
        public List<FormTemplateDefinition> GetFormTemplateDefinitions(FormCategories category, FormSubCategories formSubcategory)
        {
            var metadata = GetFormTemplateMetadata(category, formSubcategory);
            return new FormTemplateHelper(_serviceContext).GetFormTemplateDefinitionsForApi(metadata).ToList();
        }

        /// <summary>
        /// Same as GetFormTemplateDefinitions, but asks the helper for the base template
        /// definitions.
        /// </summary>
        public List<FormTemplateDefinition> GetBaseFormTemplateDefinitions(FormCategories category, FormSubCategories formSubcategory)
        {
            var metadata = GetFormTemplateMetadata(category, formSubcategory);
            return new FormTemplateHelper(_serviceContext).GetBaseFormTemplateDefinitionsForApi(metadata).ToList();           
        }

        /// <summary>
        /// Looks up a single named template. Both the definition and the out custom form are the
        /// first element of the helper's results, or null when the helper returns null or an empty
        /// sequence.
        /// </summary>
        public FormTemplateDefinition GetFormTemplateInfo(FormCategories category, FormSubCategories formSubcategory, string formTemplateName, out ICustomForm customFormTemplate)
        {
            var metadata = GetFormTemplateMetadataInfo(category, formSubcategory, formTemplateName);
            IEnumerable<ICustomForm> customFormTemplates;

            var ret = new FormTemplateHelper(_serviceContext).GetFormTemplateInfoForApi(metadata, out customFormTemplates);
            customFormTemplate = customFormTemplates != null ? customFormTemplates.FirstOrDefault() : null;
            return ret != null ? ret.FirstOrDefault() : null;
        }
        
        /// <summary>
        /// Splits the form model pair into its data parameter key and value before handing both to
        /// the workspace helper.
        /// </summary>
        public IFormWorkspaceViewModel GetFormWorkspaceViewModel(FormTemplateDefinition formDefinition, 
            ICustomForm customForm, KeyValuePair<FormDataParams, object> formModel, ICompanyFile cf)
        {
            return FormWorkspaceHelper.GetFormWorkspaceViewModel(formDefinition,
                formModel.Key, formModel.Value, customForm, _serviceContext, cf);
        }

        /// <summary>
        /// One-item list pairing category and subcategory, in the shape FormTemplateHelper expects.
        /// </summary>
        private static IEnumerable<FormTemplatePair> GetFormTemplateMetadata(FormCategories category, FormSubCategories formSubcategory)
        {
            return new List<FormTemplatePair>
            { 
                new FormTemplatePair
                {
                    Category = category,
                    SubCategory = formSubcategory,
                }
            };
        }

        /// <summary>
        /// As above, but the metadata also carries a template name.
        /// </summary>
        private static IEnumerable<FormTemplatePairInfo> GetFormTemplateMetadataInfo(FormCategories category, FormSubCategories formSubcategory, string formTemplateName)
        {
            return new List<FormTemplatePairInfo>
            { 
                new FormTemplatePairInfo
                {
                    Category = category,
                    SubCategory = formSubcategory,
                    FormTemplateName = formTemplateName
                }
            };
        }
    }
}
