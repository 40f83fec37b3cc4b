// Stand-in for the printing parameters of Huxley's purchase forms (VALNEVIK.Huxley.RF): a bill, purchase order or
// purchase quote of a layout, in a status. The forms engine reads the purchase (the record id) for them: see
// FormDataModelFactoryService.cs.
using VALNEVIK.Huxley.RF.API.Core.ViewModels;

namespace VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices
{
    /// <summary>The purchase form: what is printed and in which layout.</summary>
    public enum FormPurchaseType
    {
        None = 0,
        Service = 1,
        BillService = 2,
        ItemBill = 3,
        Bill = 4,
        PO = 5,
        PurchaseOrder = 6,
        Professional = 7,
        ServiceQuote = 8,
        ItemQuote = 9,
        ProfessionalQuote = 10
    }

    /// <summary>What the purchase is printed as: a bill (Original), an order (AllPurchases) or a quote.</summary>
    public enum FormPurchaseStatus
    {
        Original = 1,
        AllPurchases = 2,
        Quote = 3
    }

    /// <summary>A purchase (the record id of its BusinessEvent row, or of its PurchaseOrder row for an order) to print.</summary>
    public class FormPurchaseParams : FormPrintingParams
    {
        public FormPurchaseParams(int recordId) : base(recordId)
        {
        }

        public FormPurchaseStatus PurchaseStatus { get; set; }

        public FormPurchaseType PurchaseType { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>The layout of a purchase form (a bill's, order's or quote's).</summary>
    public enum PurchaseLayoutType
    {
        Service = 1,
        ServicePurchase = Service,
        Item = 2,
        PurchaseOrderItemEmail = Item,
        Professional = 3,
        Miscellaneous = 5
    }
}
