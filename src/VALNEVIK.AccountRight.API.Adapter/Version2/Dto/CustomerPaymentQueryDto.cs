/*
 * Holds two row shapes for customer payments: a payment header and its lines, both carrying a
 * PaymentId field. Each line holds amounts and optional order and invoice references, and it
 * derives whether its invoice counts as purged. The header holds the customer link, the receipt
 * details, the received amounts and the optional currency data.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    internal class CustomerPaymentLineQueryDto
    {
        public int PaymentId { get; set; }
        public int RecordId { get; set; }
        public decimal Amount { get; set; }
        public decimal? AmountForeign { get; set; }
        public decimal? GainOrLoss { get; set; }
        public string OrderNumber { get; set; }
        public Guid? OrderUid { get; set; }
        public Huxley.API.Enums.LayoutType? OrderLayoutType { get; set; }
        public Guid? InvoiceUid { get; set; }
        public int? InvoiceId { get; set; }
        public string InvoiceNumber { get; set; }
        public int? InvoiceLayoutType { get; set; }
        public int? InvoiceLineType { get; set; }
        /// <summary>
        /// True only when Type is 43 and either InvoiceUid is missing or CreatedByWindowId is 78.
        /// For example, Type 43 with an InvoiceUid set and CreatedByWindowId 12 gives false, while
        /// Type 43 with no InvoiceUid gives true.
        /// </summary>
        public bool IsInvoicePurged => Type == 43 && (!InvoiceUid.HasValue || CreatedByWindowId == 78);
        public int? CreatedByWindowId { get; set; }
        public int Type { get; set; }
    }

    internal class CustomerPaymentQueryDto
    {
        public int PaymentId { get; set; }
        public long RowVersion { get; set; }
        public Guid? Uid { get; set; }
        public CardLinkDto Customer { get; set; }
        public int AccountId { get; set; }
        public string ReceiptNumber { get; set; }
        public DateTime DateOccurred { get; set; }
        public string PaymentMethod { get; set; }
        public string Memo { get; set; }
        public decimal? AmountReceived { get; set; }
        public decimal? AmountReceivedForeign { get; set; }
        public int? ForeignCurrencyId { get; set; }
        public decimal? CurrencyExchangeRate { get; set; }
        public Guid? TransactionUid { get; set; }
    }
}
