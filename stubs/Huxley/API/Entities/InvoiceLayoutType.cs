// Stand-in for Huxley's sale layout codes: a customer's default sale layout and a sale's layout (its Layout event
// property), as the company file's numbers.
namespace VALNEVIK.Huxley.API.Entities
{
    public enum InvoiceLayoutType
    {
        Service = 1,
        ItemInvoice = 2,
        Professional = 3,
        ProductTimebilling = 4,
        Miscellaneous = 5,
        // The same layouts as the order and quote repositories name them.
        Item = ItemInvoice,
        ProductInvoice = ItemInvoice,
        TimeBilling = ProductTimebilling
    }
}
