/*
 * Adds the delivery and shipping columns that MapEntity copies onto a time billing order.
 * DeliveryIntention is converted with MapToDocumentAction.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class TimeBillingOrderDto : OrderDto
	{
		public string ShipToAddress { get; set; }
		public string Comment { get; set; }
		public string ShippingMethod { get; set; }
		public DateTime? PromisedDate { get; set; }
		public DocumentAction DeliveryIntention { get; set; }
	}
}
