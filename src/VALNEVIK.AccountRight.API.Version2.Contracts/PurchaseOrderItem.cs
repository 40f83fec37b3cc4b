using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase order of the item layout.
    /// </summary>
    public class PurchaseOrderItem : PurchaseOrderWithMultiCurrencySupport<PurchaseOrderItemLine>
    {
        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction OrderDeliveryStatus { get; set; }

        public string ShippingMethod { get; set; }
    }
}
