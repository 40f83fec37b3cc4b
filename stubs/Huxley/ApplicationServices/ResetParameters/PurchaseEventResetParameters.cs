// Stand-in for Huxley's reset parameters of a purchase bill container: what a new bill is prepared from.
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
    public class PurchaseEventResetParameters
    {
        /// <summary>Record id of what the bill is made from (a PurchaseOrder row for ConvertedFromOrder).</summary>
        public int ReferenceId { get; set; }

        public PurchaseBillLoadAction PurchaseBillLoadAction { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Enums
{
    public enum PurchaseBillLoadAction
    {
        /// <summary>A new, empty bill.</summary>
        NewBill = 0,

        /// <summary>A new bill made from a purchase order.</summary>
        ConvertedFromOrder = 1
    }
}
