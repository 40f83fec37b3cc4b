/*
 * Holds the columns shared by every sale order line. ParentSaleOrderId groups lines under their
 * order, and LineNumber sets their order on the entity.
 */
using System;
using SaleOrderLineTypes = VALNEVIK.Huxley.API.Enums.SaleOrderLineTypes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class OrderLineDto
	{
		public int RecordId { get; set; }
		public int ParentSaleOrderId { get; set; }
		public SaleOrderLineTypes Type { get; set; }
		public string Description { get; set; }
		public byte[] ChangeCtr { get; set; }
		public int LineNumber { get; set; }
	}
}
