// Stand-in for Huxley's form template catalogue (VALNEVIK.Huxley.RF): the form categories and sub-categories, the base
// (system) form templates (statements, remittances, the sales forms of the invoice layouts, the purchase forms and the
// payment summaries), each a FormTemplateType member marked with its FormType, and form template definitions.
// A custom form (a CustomForm row) names its base template by its FormSubCategory, which is the FormTemplateType's number.
// Some categories and sub-categories go by two names (the forms engine's and the API's); both name the same number.
using System;
using System.Linq;

namespace VALNEVIK.Huxley.RF.API.FormTemplates
{
    public enum FormCategories
    {
        None = 0,
        CustomerForm = 1,
        SupplierForm = 2,
        GeneralLedgerForm = 3,
        SALES = 4,
        sales = SALES,
        Sales = SALES,
        STATEMENTS = 5,
        statements = STATEMENTS,
        PURCHASES = 6,
        /// <summary>The sales forms (invoices, orders and quotes) under the name of the debits they raise.</summary>
        Debits = SALES,

        Payment = 7,
        Purchases = PURCHASES,
        Invoices = SALES,
        StatementsADCGRV = STATEMENTS,

        // The payroll forms: an employee's pay advice (of a pay) and payment summaries (of a payroll year) and their lodgement history.
        ReceiptsAU = 8,
        PaymentSummary = 9,
        LodgementHistory = 10
    }

    public enum FormSubCategories
    {
        None = 0,
        CustomerInvoiceForm = 1,
        CustomerStatementForm = 2,
        SupplierRemittanceAdvice = 3,
        SupplierMonthlyEbanking = 4,
        SupplierMonthlyEbankingDetail = 5,
        GeneralLedgerCustomReports = 6,
        GeneralLedgerDrillDown = 7,
        INVOICE_STATEMENTS = 8,
        SalesStatementInvoice = INVOICE_STATEMENTS,
        ACTIVITY_STATEMENTS = 9,
        SalesStatementActivity = ACTIVITY_STATEMENTS,

        // The sales forms (invoices) of the layouts: service, item ("other"), professional and time billing.
        Service = 11,
        Other = 12,
        Professional = 13,
        InvoiceTimeBilling = 14,
        // The same sales forms as the order and quote repositories name them.
        ServiceForm = Service,
        HeaderFooter = Service,
        SalesQuote = Service,
        ItemForm = Other,
        Order = Professional,
        SalesTimeBillingQuote = InvoiceTimeBilling,

        // The cheque printed for a spend money transaction.
        Cheque = 15,
        CreditRefund = 16,

        // The purchase forms: bills, purchase orders and purchase quotes of the layouts.
        PurchaseInvoices = 17,
        BillXDoc = 18,
        PurchaseOrders = 19,
        PurchaseProfessional = 20,
        FormPurchaseOrder = 21,
        SalesOrders = 22,
        PurchaseQuoteService = 23,
        PurchaseQuoteItem = 24,
        PurchaseQuoteProfessional = 25,

        // The remittance advice printed for a supplier payment.
        Remittance = 26
    }

    /// <summary>Marks a FormTemplateType member as a base form template of the category and sub-category, with its name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormTypeAttribute : Attribute
    {
        public FormTypeAttribute(FormCategories category, FormSubCategories subCategory, string name)
        {
            Category = category;
            SubCategory = subCategory;
            Name = name;
        }

        public FormCategories Category { get; }

        public FormSubCategories SubCategory { get; }

        public string Name { get; }
    }

    /// <summary>The base form templates; a member's number is its sub-category's.</summary>
    public enum FormTemplateType
    {
        None = 0,

        [FormType(FormCategories.CustomerForm, FormSubCategories.CustomerInvoiceForm, "Invoice")]
        CustomerInvoice = 1,

        [FormType(FormCategories.CustomerForm, FormSubCategories.CustomerStatementForm, "Statement")]
        CustomerStatement = 2,

        [FormType(FormCategories.SupplierForm, FormSubCategories.SupplierRemittanceAdvice, "Remittance Advice")]
        SupplierRemittanceAdvice = 3,

        [FormType(FormCategories.SupplierForm, FormSubCategories.SupplierMonthlyEbanking, "Monthly e-Banking")]
        SupplierMonthlyEbanking = 4,

        [FormType(FormCategories.SupplierForm, FormSubCategories.SupplierMonthlyEbankingDetail, "Monthly e-Banking Detail")]
        SupplierMonthlyEbankingDetail = 5,

        [FormType(FormCategories.GeneralLedgerForm, FormSubCategories.GeneralLedgerCustomReports, "Custom Report")]
        GeneralLedgerCustomReport = 6,

        [FormType(FormCategories.GeneralLedgerForm, FormSubCategories.GeneralLedgerDrillDown, "Drill Down")]
        GeneralLedgerDrillDown = 7,

        [FormType(FormCategories.STATEMENTS, FormSubCategories.INVOICE_STATEMENTS, "Unpaid Invoices with Mailing Label")]
        CFStatementInvoiceUnpaidMailingLabel = 8,

        [FormType(FormCategories.STATEMENTS, FormSubCategories.ACTIVITY_STATEMENTS, "All Account Transactions")]
        CFStatementActivityAllAccountTransactions = 9,

        /// <summary>The payment details page appended to a form; not a template of its own.</summary>
        PaymentDetails = 10,

        [FormType(FormCategories.SALES, FormSubCategories.Service, "Service")]
        ServiceInvoice = 11,

        /// <summary>The item invoice base template (the one the form preferences use for item invoices).</summary>
        [FormType(FormCategories.SALES, FormSubCategories.Other, "Item")]
        ForUsePreferences = 12,

        [FormType(FormCategories.SALES, FormSubCategories.Professional, "Professional")]
        ProfessionalInvoice = 13,

        [FormType(FormCategories.SALES, FormSubCategories.InvoiceTimeBilling, "Time Billing")]
        InvoiceTimeBilling = 14,

        // The same base templates as the order and quote repositories name them.
        Service = ServiceInvoice,
        Invoice_Service = ServiceInvoice,
        FormServiceQuote = ServiceInvoice,
        Item = ForUsePreferences,
        SaleOrderProfessional = ProfessionalInvoice,
        InvoiceTemplated = InvoiceTimeBilling,
        FormTimeBillingQuote = InvoiceTimeBilling,

        [FormType(FormCategories.Payment, FormSubCategories.Cheque, "Cheque")]
        SpendMoneyCheque = 15,

        [FormType(FormCategories.SALES, FormSubCategories.CreditRefund, "Credit Refund")]
        CreditRefund = 16,

        [FormType(FormCategories.PURCHASES, FormSubCategories.PurchaseInvoices, "Item Bill")]
        ProfessionalTemplate = 17,

        [FormType(FormCategories.PURCHASES, FormSubCategories.BillXDoc, "Service Bill")]
        Bill = 18,

        [FormType(FormCategories.PURCHASES, FormSubCategories.PurchaseOrders, "Professional Bill")]
        ProfessionalItem = 19,

        [FormType(FormCategories.SALES, FormSubCategories.PurchaseProfessional, "Professional Purchase Order")]
        PurchaseOrderProf = 20,

        [FormType(FormCategories.SALES, FormSubCategories.FormPurchaseOrder, "Item Purchase Order")]
        ItemPurchaseOrder = 21,

        [FormType(FormCategories.SALES, FormSubCategories.SalesOrders, "Service Purchase Order")]
        ServicePurchaseOrder = 22,

        [FormType(FormCategories.STATEMENTS, FormSubCategories.PurchaseQuoteService, "Service Purchase Quote")]
        PurchaseQuoteService = 23,

        [FormType(FormCategories.STATEMENTS, FormSubCategories.PurchaseQuoteItem, "Item Purchase Quote")]
        PurchaseQuoteItem = 24,

        [FormType(FormCategories.STATEMENTS, FormSubCategories.PurchaseQuoteProfessional, "Professional Purchase Quote")]
        PurchaseQuoteProfessional = 25,

        [FormType(FormCategories.Payment, FormSubCategories.Remittance, "Remittance Advice")]
        RemittanceAdviceRemote = 26,

        // The payment summaries: individual non-business (INB), employment termination payment (ETP), fringe benefits
        // (FBT) and the lodgement history (LH), each in its original and amended form.
        [FormType(FormCategories.PaymentSummary, FormSubCategories.None, "Individual Non-Business")]
        INB = 27,

        [FormType(FormCategories.PaymentSummary, FormSubCategories.None, "Individual Non-Business (Amended)")]
        PBIS = 28,

        [FormType(FormCategories.PaymentSummary, FormSubCategories.None, "Employment Termination Payment")]
        ETP = 29,

        [FormType(FormCategories.PaymentSummary, FormSubCategories.None, "Employment Termination Payment (Amended)")]
        ETPIS = 30,

        [FormType(FormCategories.PaymentSummary, FormSubCategories.None, "Fringe Benefits")]
        FringeBenefitsTaxPaymentSummaryIndividual = 31,

        [FormType(FormCategories.PaymentSummary, FormSubCategories.None, "Fringe Benefits (Amended)")]
        PSIS = 32,

        [FormType(FormCategories.LodgementHistory, FormSubCategories.None, "Lodgement History")]
        EmployeePaymentSummaryLH = 33,

        [FormType(FormCategories.LodgementHistory, FormSubCategories.None, "Lodgement History (Amended)")]
        EmployeePaymentSummaryLHAmended = 34
    }

    /// <summary>What a form template type is: its category, sub-category and base template name (from its FormType).</summary>
    public class FormTemplateInfo
    {
        public FormTemplateInfo(FormTemplateType formType)
        {
            FormType = formType;
            var attribute = typeof(FormTemplateType).GetField(formType.ToString())?
                .GetCustomAttributes(typeof(FormTypeAttribute), false).Cast<FormTypeAttribute>().FirstOrDefault();
            Category = attribute?.Category ?? FormCategories.None;
            SubCategory = attribute?.SubCategory ?? (FormSubCategories)(int)formType;
            Name = attribute?.Name;
        }

        public FormTemplateType FormType { get; }

        public FormCategories Category { get; }

        public FormSubCategories SubCategory { get; }

        /// <summary>The base template's name; null for a type that is not a base template.</summary>
        public string Name { get; }
    }

    /// <summary>A form template: a base template (from its type only) or a custom form based on one.</summary>
    public class FormTemplateDefinition
    {
        public FormTemplateDefinition(FormTemplateType formType)
        {
            TemplateInfo = new FormTemplateInfo(formType);
            FormTemplateName = TemplateInfo.Name ?? formType.ToString();
            IsBaseTemplate = true;
        }

        public FormTemplateDefinition(FormTemplateType formType, string formTemplateName, string description)
        {
            TemplateInfo = new FormTemplateInfo(formType);
            FormTemplateName = formTemplateName;
            Description = description;
        }

        public FormTemplateInfo TemplateInfo { get; }

        public string FormTemplateName { get; }

        public string Description { get; }

        public bool IsBaseTemplate { get; }

        public FormTemplateType TemplateType => TemplateInfo.FormType;

        /// <summary>The id of the company file the definition was read for.</summary>
        public Guid? CorrelationKey { get; set; }
    }
}
