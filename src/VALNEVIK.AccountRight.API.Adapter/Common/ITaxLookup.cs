/*
 * A lookup that also carries the tax code's text.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface ITaxLookup : ILookup
    {
        string TaxCode { get; set; }
    }
}
