// Stand-in for Huxley's sale layout codes (a customer's default sale layout, stored as its number).
namespace VALNEVIK.Huxley.API.Entities
{
    public enum InvoiceLayoutType
    {
        Service = 1,
        Itemised = 2,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5
    }
}
