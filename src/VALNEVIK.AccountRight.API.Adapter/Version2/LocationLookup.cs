using VALNEVIK.AccountRight.API.Adapter.Common;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Data class for Huxley location query to get additional attributes from Huxley Location entity.
    /// </summary>
    public class LocationLookup : Lookup, ILocationLookup
    {
        /// <summary>
        /// IsVisible has no counterpart in LocationDto; CanSell appears in both.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool CanSell { get; set; }
    }
}
