/*
 * Holds one bill's header as read from the data layer: supplier reference, addresses, dates,
 * cached totals, applied, allocated and balance-due amounts, payment terms, status, supplier link,
 * source purchase order and currency. Most numeric fields are nullable so an unset value stays
 * apart from zero.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BillQueryDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public string Description { get; set; }
        public DateTime DateOccurred { get; set; }
        public string ReferenceForCard { get; set; }
        public string Address { get; set; }
        public string ShipToAddress { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Comment { get; set; }
        public DateTime? PromisedDate { get; set; }
        public string Memo { get; set; }
        public int DeliveryIntention { get; set; }
        /// <summary>
        /// From here to BalanceDueAmountForeign the amounts come in plain and Foreign pairs, like
        /// the line DTO, whose Foreign prices BuildLine reads only when a bill is foreign.
        /// </summary>
        public decimal? CachedAmount { get; set; }
        public decimal? CachedAmountForeign { get; set; }
        public decimal? CachedTaxAmount { get; set; }
        public decimal? CachedTaxAmountForeign { get; set; }
        public decimal? AppliedAmount { get; set; }
        public decimal? AppliedAmountForeign { get; set; }
        public decimal? AllocatedAmount { get; set; }
        public decimal? AllocatedAmountForeign { get; set; }
        public decimal? BalanceDueAmount { get; set; }
        public decimal? BalanceDueAmountForeign { get; set; }
        public int? LayoutValue { get; set; }
        public string ReferralSource { get; set; }
        public string ShippingMethod { get; set; }
        /// <summary>
        /// These two are double, unlike the decimal amounts, so any arithmetic that mixes them with
        /// the amounts needs an explicit conversion.
        /// </summary>
        public double? ChargeForLatePayment { get; set; }
        public double? DiscountForEarlyPayment { get; set; }
        public int? NumberOfDaysForDiscount { get; set; }
        public int? NumberOfDaysForBalanceDue { get; set; }
        public short? PaymentType { get; set; }
        public bool? IsTaxInclusive { get; set; }
        public int? CategoryId { get; set; }
        public bool? IsReportable { get; set; }
        public PurchaseStatus BillStatus { get; set; }
        /// <summary>
        /// The supplier card arrives as a CardLinkDto, not as a bare id.
        /// </summary>
        public CardLinkDto SupplierLinkDto { get; set; }
        public Guid? SourcePurchaseOrderUid { get; set; }
        public string SourcePurchaseOrderNumber { get; set; }
        public int? CurrencyId { get; set; }
        public decimal? CurrencyExchangeRate { get; set; }
    }
}
