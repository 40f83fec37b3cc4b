using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase order of the miscellaneous layout.
    /// </summary>
    public class PurchaseOrderMiscellaneous : PurchaseOrderWithLines<PurchaseOrderMiscellaneousLine>
    {
        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction OrderDeliveryStatus { get; set; }
    }
}
