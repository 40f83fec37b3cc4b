using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The Purchase Order Item DTO.
    /// </summary>
    public class PurchaseOrderItemDto : PurchaseOrderMultiCurrencyDto
    {
        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public String Comment { get; set; }

        /// <summary>
        /// Gets or sets the shipping method.
        /// </summary>
        public String ShippingMethod { get; set; }

        /// <summary>
        /// Gets or sets the promised date.
        /// </summary>
        public DateTime? PromisedDate { get; set; }

        /// <summary>
        /// Gets or sets the DeliveryIntention.
        /// </summary>
        public DocumentAction DeliveryIntention { get; set; }
    }
}
