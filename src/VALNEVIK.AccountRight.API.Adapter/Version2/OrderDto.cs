/*
 * Carries one sale order's header columns as read from the company file. TimeBillingOrderDto
 * extends it with delivery fields, and the time billing query helper maps it onto the API entity.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class OrderDto
	{
		public int RecordId { get; set; }
		/// <summary>
		/// Kept as raw bytes. On lines, the matching column is turned into a long row version with
		/// ToLong.
		/// </summary>
		public byte[] ChangeCtr { get; set; }
		public Guid UID { get; set; }
		public string Description { get; set; }
		public bool? IsTaxInclusive { get; set; }
		public LayoutType? LayoutValue { get; set; }
		public DateTime Date { get; set; }
		public string CustomerPurchaseOrderNumber { get; set; }
		public CardLinkDto Customer { get; set; }
		public double? ChargeForLatePayment { get; set; }
		public double? DiscountForEarlyPayment { get; set; }
		public int? NumberOfDaysForDiscount { get; set; }
		public int? NumberOfDaysForBalanceDue { get; set; }
		public short? PaymentType { get; set; }
		public decimal CachedTaxAmount { get; set; }
		public decimal CachedAmount { get; set; }
		public int? CategoryId { get; set; }
		public CardLinkDto Salesperson { get; set; }
		public string Memo { get; set; }
		public string ReferralSource { get; set; }
		public decimal AppliedToDate { get; set; }
		public decimal BalanceDue { get; set; }
		/// <summary>
		/// Typed with the order status enum rather than a raw number.
		/// </summary>
		public SaleOrderStatus Status { get; set; }
		public int? CurrencyId { get; set; }
		public DateTime LastModified { get; set; }
	}
}
