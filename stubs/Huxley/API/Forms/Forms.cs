// Stand-in for Huxley's form API: the inputs of the forms service (the server-side forms engine that renders the online
// (SLW) form templates), the names of form categories and sub-categories, the forms service itself, custom forms and
// form data that carries the UID of what it prints.
using System;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.Huxley.API.Forms
{
    /// <summary>What the forms service is asked to render: the record, the sub-category and the template.</summary>
    public interface IFormInput
    {
        int RecordId { get; }

        string SubCategoryName { get; }

        string TemplateName { get; }

        Guid CorrelationId { get; set; }
    }

    public abstract class FormInput : IFormInput
    {
        protected FormInput(int recordId, string subCategoryName, string templateName)
        {
            RecordId = recordId;
            SubCategoryName = subCategoryName;
            TemplateName = templateName;
        }

        public int RecordId { get; }

        public string SubCategoryName { get; }

        public string TemplateName { get; }

        public Guid CorrelationId { get; set; }
    }

    public class InvoiceFormInput : FormInput
    {
        public InvoiceFormInput(int recordId, string subCategoryName, string templateName) : base(recordId, subCategoryName, templateName)
        {
        }
    }

    public class QuoteFormInput : FormInput
    {
        public QuoteFormInput(int recordId, string subCategoryName, string templateName) : base(recordId, subCategoryName, templateName)
        {
        }
    }

    public class SalesOrderFormInput : FormInput
    {
        public SalesOrderFormInput(int recordId, string subCategoryName, string templateName) : base(recordId, subCategoryName, templateName)
        {
        }
    }

    public class BillFormInput : FormInput
    {
        public BillFormInput(int recordId, string subCategoryName, string templateName, string title) : base(recordId, subCategoryName, templateName)
        {
            Title = title;
        }

        public string Title { get; }
    }

    public class PurchaseOrderFormInput : FormInput
    {
        public PurchaseOrderFormInput(int recordId, string subCategoryName, string templateName, string title) : base(recordId, subCategoryName, templateName)
        {
            Title = title;
        }

        public string Title { get; }
    }

    public class ActivityStatementFormInput : FormInput
    {
        public ActivityStatementFormInput(int cardId, string templateName, bool addFinanceChargesToAmountDue, DateTime fromDate, DateTime toDate)
            : base(cardId, FormTypesUtil.GetSubCategoryName(FormSubCategories.ACTIVITY_STATEMENTS), templateName)
        {
            AddFinanceChargesToAmountDue = addFinanceChargesToAmountDue;
            FromDate = fromDate;
            ToDate = toDate;
        }

        public bool AddFinanceChargesToAmountDue { get; }

        public DateTime FromDate { get; }

        public DateTime ToDate { get; }
    }

    public class InvoiceStatementFormInput : FormInput
    {
        public InvoiceStatementFormInput(int cardId, string templateName, bool includeInvoicesUpToStatementDate, bool itemizedPaymentDetailsForEachInvoice,
            bool addFinanceChargesToAmountDue, DateTime toDate)
            : base(cardId, FormTypesUtil.GetSubCategoryName(FormSubCategories.INVOICE_STATEMENTS), templateName)
        {
            IncludeInvoicesUpToStatementDate = includeInvoicesUpToStatementDate;
            ItemizedPaymentDetailsForEachInvoice = itemizedPaymentDetailsForEachInvoice;
            AddFinanceChargesToAmountDue = addFinanceChargesToAmountDue;
            ToDate = toDate;
        }

        public bool IncludeInvoicesUpToStatementDate { get; }

        public bool ItemizedPaymentDetailsForEachInvoice { get; }

        public bool AddFinanceChargesToAmountDue { get; }

        public DateTime ToDate { get; }
    }

    /// <summary>The names the forms service knows categories and sub-categories by: the engine's enum names, in capitals.</summary>
    public static class FormTypesUtil
    {
        public static string GetCategoryName(FormCategories category) => Name(typeof(FormCategories), category);

        public static string GetSubCategoryName(FormSubCategories subCategory) => Name(typeof(FormSubCategories), subCategory);

        /// <summary>The first name declared for the value (an alias declared after it is not used).</summary>
        private static string Name(Type enumType, object value)
        {
            foreach (var name in Enum.GetNames(enumType))
            {
                if (Equals(Enum.Parse(enumType, name), value))
                    return name.ToUpperInvariant();
            }
            return value.ToString().ToUpperInvariant();
        }
    }
}

namespace VALNEVIK.Huxley.API.Services.Forms
{
    using VALNEVIK.Huxley.API.Forms;

    /// <summary>An online (SLW) form template's settings (a FormTemplateSetting row).</summary>
    public interface IFormTemplateSettings
    {
        int Id { get; }

        string TemplateName { get; }
    }

    /// <summary>The online form templates' settings.</summary>
    public interface IFormTemplateSettingsService
    {
        /// <summary>The settings of the template with the name (trimmed, any case); null when there is none.</summary>
        IFormTemplateSettings GetTemplateSettingsByName(string templateName);
    }

    /// <summary>The forms service: renders a form with an online (SLW) form template on the server.</summary>
    public interface IFormService : IServiceBase
    {
        /// <summary>True when the template is an online form template that the service renders for the category.</summary>
        bool CanGenerateForm(string templateName, string categoryName, string subCategoryName);

        /// <summary>The rendered form (PDF).</summary>
        byte[] GetForm(IFormInput formInput);
    }
}

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>A custom form template (a CustomForm row), based on the base template its FormSubCategory names.</summary>
    public interface ICustomForm
    {
        int Id { get; }

        string FormName { get; }

        string Description { get; }

        int? FormCategory { get; }

        int? FormSubCategory { get; }
    }

    /// <summary>Data that carries the UID of the entity it belongs to.</summary>
    public interface IUidable
    {
        Guid Uid { get; }
    }
}
