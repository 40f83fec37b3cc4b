/*
 * Lookup entry for a location with visibility and can-sell flags.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface ILocationLookup : ILookup
    {
        bool IsVisible { get; set; }

        bool CanSell { get; set; }
    }
}
