using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase order of the professional layout.
    /// </summary>
    public class PurchaseOrderProfessional : PurchaseOrderWithLines<PurchaseOrderProfessionalLine>
    {
        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction OrderDeliveryStatus { get; set; }
    }
}
