/*
 * Pairs a line record id with its purchase event id and line type.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierPaymentPurchaseEventLineDto
	{
		public int RecordId { get; set; }
		public int PurchaseEventId { get; set; }
		public BusinessEventLineTypes LineType { get; set; }
	}
}
