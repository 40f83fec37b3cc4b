// Stand-in for Huxley's forms service, which renders forms with the online (SLW) form templates on a server: the
// templates are the company file's FormTemplateSetting rows {RecordId, TemplateName}, and they are statement and
// remittance templates (as the adapter's form template list has them). Rendering them is not done here.
using System;
using System.Linq;
using VALNEVIK.Huxley.API.Forms;
using VALNEVIK.Huxley.API.Services.Forms;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class FormService : IFormService
    {
        private static readonly string[] OnlineTemplateCategories =
        {
            FormTypesUtil.GetCategoryName(FormCategories.STATEMENTS),
            FormTypesUtil.GetCategoryName(FormCategories.SupplierForm)
        };

        private readonly CompanyFile _companyFile;

        public FormService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public bool CanGenerateForm(string templateName, string categoryName, string subCategoryName)
        {
            if (string.IsNullOrWhiteSpace(templateName) || !OnlineTemplateCategories.Contains(categoryName))
                return false;
            lock (_companyFile.Store.SyncRoot)
                return _companyFile.Store.Rows("FormTemplateSetting")
                    .Any(r => string.Equals(r.GetString("TemplateName")?.Trim(), templateName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public byte[] GetForm(IFormInput formInput)
        {
            throw new PlatformNotSupportedException($"Online form template '{formInput.TemplateName}' is rendered by the forms service's server, which is not available here.");
        }
    }
}
