/*
 * Carries item quote data on top of QuoteDto: a ship-to address, comment, shipping method,
 * optional promised date and a DocumentAction delivery intention.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemQuoteDto : QuoteDto
    {
        public string ShipToAddress { get; set; }
        public string Comment { get; set; }
        public string ShippingMethod { get; set; }
        public Nullable<DateTime> PromisedDate { get; set; }
        public DocumentAction DeliveryIntention { get; set; }
    }
}
