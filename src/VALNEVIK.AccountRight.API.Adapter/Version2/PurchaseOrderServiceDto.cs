/*
 * Row shape for service purchase order headers, adding comment, shipping method, promised date and
 * delivery intention.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderServiceDto : PurchaseOrderMultiCurrencyDto
    {
        public string Comment { get; set; }
        public string ShippingMethod { get; set; }
        public DateTime? PromisedDate { get; set; }
        public DocumentAction DeliveryIntention { get; set; }
    }
}
