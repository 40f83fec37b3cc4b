/*
 * Flat row for a fetched debit settlement: keys, change counter, header text and date, cached
 * amount, linked purchase event, optional foreign currency and supplier link.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class DebitSettlementDto
	{
		public int RecordId { get; set; }
		public Guid UID { get; set; }
		public byte[] ChangeCtr { get; set; }

		public string Description { get; set; }
		public DateTime DateOccurred { get; set; }
		public decimal? CachedAmount { get; set; }
		public string Memo { get; set; }
		public Guid? PurchaseEventUID { get; set; }
		public string PurchaseEventDescription { get; set; }
		public int? ForeignCurrencyId { get; set; }

		public CardLinkDto SupplierLink { get; set; }
	}
}
