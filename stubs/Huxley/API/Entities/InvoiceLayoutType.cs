// Stand-in for Huxley's sale layout codes (a customer's default sale layout); callers only cast the company file's numbers.
namespace VALNEVIK.Huxley.API.Entities
{
    public enum InvoiceLayoutType
    {
    }
}
