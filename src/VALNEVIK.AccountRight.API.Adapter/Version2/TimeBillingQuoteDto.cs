/*
 * Carries the header fields a time-billing quote adds to the shared quote data; MapEntity copies
 * them onto the entity and maps DeliveryIntention to its delivery status.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using VALNEVIK.Huxley.API.Enums;

    public class TimeBillingQuoteDto : QuoteDto
    {
        public String ShipToAddress { get; set; }

        public String Comment { get; set; }

        public String ShippingMethod { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction DeliveryIntention { get; set; }
    }
}
