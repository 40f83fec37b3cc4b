/*
 * Pairs a line record id with its purchase order id and line type.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierPaymentPurchaseOrderLineDto
	{
		public int RecordId { get; set; }
		public int PurchaseOrderId { get; set; }
		public PurchaseOrderLineTypes LineType { get; set; }
	}
}
