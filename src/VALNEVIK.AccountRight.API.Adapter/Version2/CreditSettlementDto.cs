/*
 * Flat data carriers for credit settlements: one class holds the header row (event, linked sale
 * event, currency, customer card) and the other holds one line each. Nullable members can come
 * back empty.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using System;

    public class CreditSettlementDto
    {
        public int RecordId { get; set; }

        public Guid UID { get; set; }

        public string Description { get; set; }

        public DateTime DateOccurred { get; set; }

        public decimal? CachedAmount { get; set; }

        public string Memo { get; set; }

        public Guid? SaleEventUID { get; set; }

        public string SaleEventDescription { get; set; }

        public byte[] ChangeCtr { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public CardLinkDto ContactLinkDto { get; set; }
    }

    public class CreditSettlementLineDto
    {
        public int RecordId { get; set; }

        public int LineRecordId { get; set; }

        /// <summary>
        /// A raw integer that ConvertToCreditSettlementLineType casts to
        /// HuxleyCreditSettlementLineType.
        /// </summary>
        public int Type { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// When both InvoiceUID and OrderId are null, the conversion returns Unknown whatever the
        /// Type is.
        /// </summary>
        public Guid? InvoiceUID { get; set; }

        public string InvoiceDescription { get; set; }

        public int? OrderId { get; set; }

        public string OrderDescription { get; set; }

        public Guid? OrderUID { get; set; }

        public int LineNumber { get; set; }
    }
}
