// Stand-in for Huxley's RF forms engine (VALNEVIK.Huxley.RF): the form templates of a category and sub-category (the
// base templates of FormTemplateType, and the company file's custom forms based on them), the form data read for the
// printing parameters (statements, sales, cheques and purchases: FormDataModelFactoryService.cs), and the print view of the data, a WPF FixedDocument
// with a plain page of the data's text (the engine's designed layouts are not rebuilt). The print view needs WPF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.RF.API.Core.Models;
using VALNEVIK.Huxley.RF.API.Core.Services.FormDataModelFactory;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.API.Core.Views;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Statements;
using VALNEVIK.Huxley.RF.API.FormTemplates.WorkspaceViewModel;
using VALNEVIK.Huxley.RF.Core.Presentation.Documents;

namespace VALNEVIK.Huxley.RF.API.Core.Models
{
    /// <summary>The company file services the forms engine reads through.</summary>
    public interface IRFServiceContext
    {
        T CreateService<T>() where T : class, IServiceBase;
    }

    public class FormTemplatePair
    {
        public FormCategories Category { get; set; }

        public FormSubCategories SubCategory { get; set; }
    }

    public class FormTemplatePairInfo : FormTemplatePair
    {
        public string FormTemplateName { get; set; }
    }
}

namespace VALNEVIK.Huxley.RF.API.Core.ViewModels
{
    /// <summary>What form data is read for: the record.</summary>
    public abstract class FormDataParams
    {
        protected FormDataParams(int recordId)
        {
            RecordId = recordId;
        }

        public int RecordId { get; }
    }

    /// <summary>What a form of a record is printed with: the record and the number of copies.</summary>
    public class FormPrintingParams : FormDataParams
    {
        public FormPrintingParams(int recordId) : base(recordId)
        {
        }

        /// <summary>The number of copies to print.</summary>
        public int NoOfCopies { get; set; } = 1;
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Statements
{
    /// <summary>A statement of the customer card (the record id) and its options.</summary>
    public class FormStatementParams : FormPrintingParams
    {
        public FormStatementParams(int recordId) : base(recordId)
        {
        }

        public bool IncludeInvoicesUpToStatementDate { get; set; }

        public bool AddFinanceChargesToAmountDue { get; set; }

        public bool ItemizedPaymentDetailsForEachInvoice { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }
    }
}

namespace VALNEVIK.Huxley.RF.API.Core.Views
{
    public enum ViewMode
    {
        Edit,
        Print
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates.WorkspaceViewModel
{
    /// <summary>A form shown with its data; in print mode it gives its print view.</summary>
    public interface IFormWorkspaceViewModel : IDisposable
    {
        void SetViewMode(ViewMode viewMode);

        FixedDocument GetPrintViewDocument(int copies, Guid? correlationKey);
    }
}

namespace VALNEVIK.Huxley.RF.API.Core.Services.FormDataModelFactory
{
    /// <summary>Reads form data from the company file.</summary>
    public interface IFormDataModelFactoryService : IServiceBase
    {
        /// <summary>The company file's custom forms (CustomForm rows).</summary>
        IEnumerable<ICustomForm> GetCustomForms();

        /// <summary>The statement of the sub-category (invoice or activity statement) for the parameters.</summary>
        object GetStatementData(FormSubCategories subCategory, FormStatementParams statementParams);

        /// <summary>The sale (invoice) of the parameters, as printed.</summary>
        object GetSaleData(FormInvoiceParams invoiceParams);

        /// <summary>The spend money transaction (cash payment) of the parameters, as printed on a cheque.</summary>
        object GetChequeData(FormPrintingParams chequeParams);

        /// <summary>The purchase (a bill, or an order) of the parameters, as printed.</summary>
        object GetPurchaseData(FormPurchaseParams purchaseParams);
    }
}

namespace VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Base
{
    public abstract class FormBaseModel
    {
        /// <summary>The id of the company file the data was read from.</summary>
        public Guid? CorrelationKey { get; set; }
    }
}

namespace VALNEVIK.Huxley.RF.Core.Presentation.Documents
{
    /// <summary>A printed page of a form: here, the form's name and its data's text.</summary>
    public class RFPrintPage : UserControl
    {
        public RFPrintPage(string text)
        {
            Content = new TextBlock { Text = text };
        }
    }
}

namespace VALNEVIK.Huxley.RF.Resources.Utilities
{
    public static class RFResourcesProductInfo
    {
        /// <summary>The product profile the forms' resources are chosen for.</summary>
        public static IProductProfile Current { get; set; }
    }
}

namespace VALNEVIK.Huxley.RF.Forms
{
    /// <summary>The form templates of categories and sub-categories.</summary>
    public class FormTemplateHelper
    {
        private readonly IRFServiceContext _serviceContext;

        public FormTemplateHelper(IRFServiceContext serviceContext)
        {
            _serviceContext = serviceContext;
        }

        /// <summary>The base templates and the custom forms of the categories and sub-categories.</summary>
        public IEnumerable<FormTemplateDefinition> GetFormTemplateDefinitionsForApi(IEnumerable<FormTemplatePair> metadata)
        {
            var pairs = metadata.ToList();
            return GetBaseFormTemplateDefinitionsForApi(pairs)
                .Concat(CustomForms(pairs).Select(Definition))
                .ToList();
        }

        /// <summary>The base templates (FormTemplateType members marked with their FormType) of the categories and sub-categories.</summary>
        public IEnumerable<FormTemplateDefinition> GetBaseFormTemplateDefinitionsForApi(IEnumerable<FormTemplatePair> metadata)
        {
            var pairs = metadata.ToList();
            return Enum.GetValues(typeof(FormTemplateType)).Cast<FormTemplateType>()
                .Select(t => new FormTemplateInfo(t))
                .Where(info => info.Name != null && pairs.Any(p => Matches(info, p)))
                .Select(info => new FormTemplateDefinition(info.FormType))
                .ToList();
        }

        /// <summary>The custom forms of the categories and sub-categories with the name (trimmed, any case).</summary>
        public IEnumerable<FormTemplateDefinition> GetFormTemplateInfoForApi(IEnumerable<FormTemplatePairInfo> metadata, out IEnumerable<ICustomForm> customFormTemplates)
        {
            var pairs = metadata.ToList();
            var forms = CustomForms(pairs)
                .Where(f => pairs.Any(p => string.Equals(f.FormName?.Trim(), p.FormTemplateName?.Trim(), StringComparison.OrdinalIgnoreCase)))
                .ToList();
            customFormTemplates = forms;
            return forms.Select(Definition).ToList();
        }

        internal static FormTemplateDefinition Definition(ICustomForm form)
            => new FormTemplateDefinition((FormTemplateType)form.FormSubCategory.Value, form.FormName, form.Description);

        private IEnumerable<ICustomForm> CustomForms(IReadOnlyCollection<FormTemplatePair> pairs)
            => _serviceContext.CreateService<IFormDataModelFactoryService>().GetCustomForms()
                .Where(f => f.FormSubCategory.HasValue && pairs.Any(p => Matches(new FormTemplateInfo((FormTemplateType)f.FormSubCategory.Value), p)));

        private static bool Matches(FormTemplateInfo info, FormTemplatePair pair)
            => info.Category == pair.Category && info.SubCategory == pair.SubCategory;
    }
}

namespace VALNEVIK.Huxley.RF.Forms.Forms
{
    using VALNEVIK.Huxley.RF.Forms;

    /// <summary>The data and the print view of forms.</summary>
    public static class FormWorkspaceHelper
    {
        /// <summary>The custom form the definition names; null for a base template.</summary>
        public static ICustomForm GetCustomForm(IRFServiceContext serviceContext, FormTemplateDefinition formDefinition)
        {
            if (formDefinition.IsBaseTemplate)
                return null;
            return serviceContext.CreateService<IFormDataModelFactoryService>().GetCustomForms()
                .FirstOrDefault(f => f.FormName == formDefinition.FormTemplateName && f.FormSubCategory == (int)formDefinition.TemplateType);
        }

        /// <summary>The form data of each printing parameter, read for the definition's sub-category.</summary>
        public static IDictionary<FormDataParams, object> GetFormData(IRFServiceContext serviceContext, FormTemplateDefinition formDefinition,
            IEnumerable<FormPrintingParams> printingParams)
        {
            var service = serviceContext.CreateService<IFormDataModelFactoryService>();
            var data = new Dictionary<FormDataParams, object>();
            foreach (var parameters in printingParams)
            {
                switch (parameters)
                {
                    case FormStatementParams statementParams:
                        data[parameters] = service.GetStatementData(formDefinition.TemplateInfo.SubCategory, statementParams);
                        break;
                    case FormInvoiceParams invoiceParams:
                        data[parameters] = service.GetSaleData(invoiceParams);
                        break;
                    case FormPrintingParams chequeParams when formDefinition.TemplateInfo.SubCategory == FormSubCategories.Cheque:
                        data[parameters] = service.GetChequeData(chequeParams);
                        break;
                    case FormPurchaseParams purchaseParams:
                        data[parameters] = service.GetPurchaseData(purchaseParams);
                        break;
                    default:
                        throw new NotSupportedException($"The forms stand-in reads the data of statements, sales, cheques and purchases only, not of {parameters.GetType().Name}.");
                }
            }
            return data;
        }

        public static IFormWorkspaceViewModel GetFormWorkspaceViewModel(FormTemplateDefinition formDefinition, FormDataParams dataParams, object data,
            ICustomForm customForm, IRFServiceContext serviceContext, ICompanyFile companyFile)
        {
            return new PrintViewModel(customForm?.FormName ?? formDefinition.FormTemplateName, data);
        }

        private sealed class PrintViewModel : IFormWorkspaceViewModel
        {
            private readonly string _formName;
            private readonly object _data;
            private ViewMode _viewMode = ViewMode.Edit;

            public PrintViewModel(string formName, object data)
            {
                _formName = formName;
                _data = data;
            }

            public void SetViewMode(ViewMode viewMode)
            {
                _viewMode = viewMode;
            }

            /// <summary>One page of the form's name and data per copy.</summary>
            public FixedDocument GetPrintViewDocument(int copies, Guid? correlationKey)
            {
                if (_viewMode != ViewMode.Print)
                    throw new InvalidOperationException("The form is not in print mode.");
                var document = new FixedDocument();
                for (var copy = 0; copy < copies; copy++)
                {
                    var page = new FixedPage();
                    page.Children.Add(new RFPrintPage(_formName + Environment.NewLine + _data));
                    var content = new PageContent();
                    ((IAddChild)content).AddChild(page);
                    document.Pages.Add(content);
                }
                return document;
            }

            public void Dispose()
            {
            }
        }
    }
}

namespace VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Composition
{
    /// <summary>Which forms get the payment details page appended: sales forms (invoices), when asked for.</summary>
    public static class FormAppendixTemplatePolicy
    {
        public static bool AllowsAppendix(FormCategories category, FormSubCategories subCategory, bool includePaymentDetailsAppendix)
            => includePaymentDetailsAppendix && category == FormCategories.SALES;
    }
}
