/*
 * Extends the quote DTO with a free-text comment, an optional promised date and a delivery
 * intention.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;

    using Huxley.API.Enums;

    public class ProfessionalQuoteDto : QuoteDto
    {
        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction DeliveryIntention { get; set; }
    }
}
