/*
 * Lookup entry for an account, adding a header flag and a numeric type.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IAccountLookup : ILookup
    {
        bool IsHeader { get; set; }

        int Type { get; set; }
    }
}
