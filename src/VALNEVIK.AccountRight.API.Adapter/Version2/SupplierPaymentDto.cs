/*
 * Internal data holder for one supplier payment record: identity and change counter, paying
 * account, local and optional foreign amounts, descriptive text, and links to supplier card and
 * currency.
 */
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	internal class SupplierPaymentDto
	{
		public int RecordID { get; set; }
		public Guid UID { get; set; }
		public byte[] ChangeCtr { get; set; }

		public int AccountID { get; set; }
		public decimal AmountPaid { get; set; }
		public decimal? AmountPaidForeign { get; set; }
		public DateTime Date { get; set; }
		public int DeliveryIntention { get; set; }
		public string Memo { get; set; }
		public string Address { get; set; }
		public string Description { get; set; }
		public string Text01 { get; set; }
		public string Text02 { get; set; }
		public string Text03 { get; set; }

		/// <summary>
		/// Unlike the other properties, SupplierLink can be set only from within this assembly.
		/// </summary>
		public CardLinkDto SupplierLink { get; internal set; }
		public CurrencyLinkQueryDto CurrencyLink { get; set; }
		public decimal? CurrencyExchangeRate { get; set; }
	}
}
