// Stand-in for the printing parameters of Huxley's sales forms (VALNEVIK.Huxley.RF): an invoice of a layout, in a
// status. The forms engine reads the sale (the record id) for them: see FormDataModelFactoryService.cs.
using VALNEVIK.Huxley.RF.API.Core.ViewModels;

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices
{
    /// <summary>The layout of the sales form.</summary>
    public enum FormInvoiceType
    {
        Service = 1,
        Item = 2,
        Professional = 3,
        Timebilling = 4,
        Miscellaneous = 5,
        /// <summary>No layout given.</summary>
        Undefined = 0,
        // The same layouts as the order and quote repositories name them.
        TimeBilling = Timebilling,
        BlankServiceOrder = Timebilling,
        StandardInvoice = Miscellaneous
    }

    /// <summary>What the sale is printed as.</summary>
    public enum FormInvoiceStatus
    {
        Invoiced = 1,
        /// <summary>An order or quote still open.</summary>
        Open = 2,
        /// <summary>An order or quote printed with its lines filled in.</summary>
        Filled = 3
    }

    public abstract class BaseFormInvoiceParams : FormPrintingParams
    {
        protected BaseFormInvoiceParams(int recordId) : base(recordId)
        {
        }

        public FormInvoiceStatus InvoiceStatus { get; set; } = FormInvoiceStatus.Invoiced;
    }

    /// <summary>A sale (the record id of its BusinessEvent row) to print with a layout's form.</summary>
    public class FormInvoiceParams : BaseFormInvoiceParams
    {
        public FormInvoiceParams(int recordId) : base(recordId)
        {
        }

        public FormInvoiceType InvoiceType { get; set; }
    }
}
