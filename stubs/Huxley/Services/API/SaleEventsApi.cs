// Stand-in for Huxley's server API (SAPI) face of a sale event (an invoice) that the adapter casts to.
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.Services.API.Events
{
    /// <summary>A sale with its UID (set before the first save to choose the new sale's UID) and the order it was made from.</summary>
    public interface ISAPISaleEvent : ISaleEvent
    {
        new Guid? UID { get; set; }

        /// <summary>Record id of the sale order the sale was made from; null for none.</summary>
        int? SourceSaleOrderId { get; }
    }
}
