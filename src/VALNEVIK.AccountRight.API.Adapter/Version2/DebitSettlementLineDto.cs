/*
 * Flat row for one settlement line, with the raw numeric Type and optional bill or order UIDs.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class DebitSettlementLineDto
	{
		public int RecordId { get; set; }

		public int LineRecordId { get; set; }

		public int Type { get; set; }

		public decimal Amount { get; set; }

		public Guid? BillUID { get; set; }

		public string BillDescription { get; set; }

		public Guid? OrderUID { get; set; }

		public string OrderDescription { get; set; }

		public int LineNumber { get; set; }
	}
}
