/*
 * Extends the base line row with job, item and activity columns that come from left joins, so any
 * of them may be null. ShipQuantity becomes Units or Hours depending on which link is present.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class TimeBillingOrderLineDto : OrderLineDto
	{
		public Guid? JobUid { get; set; }
		public string JobName { get; set; }
		public string JobNumber { get; set; }
		public Guid? ItemUid { get; set; }
		public string ItemName { get; set; }
		public string ItemNumber { get; set; }
		public Guid? ActivityUid { get; set; }
		public string ActivityName { get; set; }
		public decimal? UnitAmount { get; set; }
		public decimal? UnitAmountInclusive { get; set; }
		public decimal? ShipQuantity { get; set; }
		public DateTime? Date { get; set; }
	}
}
