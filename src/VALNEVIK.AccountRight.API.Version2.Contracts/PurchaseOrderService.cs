using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase order of the service layout.
    /// </summary>
    public class PurchaseOrderService : PurchaseOrderWithMultiCurrencySupport<PurchaseOrderServiceLine>
    {
        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction OrderDeliveryStatus { get; set; }

        public string ShippingMethod { get; set; }
    }
}
