using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// An item order as the item order query reads it: the order with its shipping details.
    /// </summary>
    public class ItemOrderDto : OrderMultiCurrencyDto
    {
        /// <summary>
        /// Job, item and location each come as a nullable UID plus a name and a number, so a line
        /// may name any, all or none of them.
        /// </summary>
        public string ShipToAddress { get; set; }

        public string Comment { get; set; }

        public string ShippingMethod { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction DeliveryIntention { get; set; }
    }

    /// <summary>
    /// A line of an item order as the item order query reads it: the item, location and job it names, and its prices.
    /// </summary>
    public class ItemOrderLineDto : OrderLineDto
    {
        public Guid? JobUid { get; set; }

        public string JobName { get; set; }

        public string JobNumber { get; set; }

        public Guid? ItemUid { get; set; }

        public string ItemName { get; set; }

        public string ItemNumber { get; set; }

        public Guid? LocationUid { get; set; }

        public string LocationName { get; set; }

        public string LocationIdentifier { get; set; }

        /// <summary>
        /// There are four unit prices: the plain and the Inclusive amount, each with a Foreign
        /// counterpart. All of them are nullable.
        /// </summary>
        public decimal? UnitAmount { get; set; }

        public decimal? UnitAmountForeign { get; set; }

        public decimal? UnitAmountInclusive { get; set; }

        public decimal? UnitAmountInclusiveForeign { get; set; }

        public decimal? ShipQuantity { get; set; }

        public decimal? DiscountPercent { get; set; }
    }
}
