/*
 * Data holder for one supplier payment line, with its amount and optional foreign figures, plus
 * nullable fields identifying a linked purchase event or purchase order.
 */
using VALNEVIK.Huxley.API.Enums;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierPaymentLineDto
	{
		public int RecordID { get; set; }
		public int LineRecordId { get; set; }
		public BusinessEventLineTypes Type { get; set; }
		public byte[] ChangeCtr { get; set; }

		public decimal Amount { get; set; }
		/// <summary>
		/// AmountForeign and GainOrLoss are nullable, so they can be absent rather than zero.
		/// </summary>
		public decimal? AmountForeign { get; set; }
		public decimal? GainOrLoss { get; set; }
		public WindowID? CreatedByScreen { get; set; }
		public int? Layout { get; set; }

		//Utility Properties for Linq
		public Guid? PurchaseEventUID { get; set; }
		public int? PurchaseEventRecordId { get; set; }
		public string PurchaseEventDescription { get; set; }
		public string PurchaseOrderDescription { get; set; }
		public Guid? PurchaseOrderUID { get; set; }
		public int? PurchaseOrderRecordId { get; set; }
	}
}
