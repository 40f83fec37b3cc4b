/*
 * Carries the header fields of a money-received transaction as a flat record, with link DTOs for
 * the contact, category and currency.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ReceiveMoneyTxnDto
    {
        // Header
        public int RecordID { get; set; }
        public Guid UID { get; set; }
        /// <summary>
        /// ChangeCtr is a byte array that travels with the record alongside RecordID and UID.
        /// </summary>
        public byte[] ChangeCtr { get; set; }

        // Core fields
        public int AccountId { get; set; }
        public CardLinkDto Contact { get; set; }
        public string ReceiptNumber { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// AmountReceived is nullable. The cached amount and cached tax amount beside it are not
        /// nullable.
        /// </summary>
        public decimal? AmountReceived { get; set; }
        public decimal CachedAmount { get; set; }
        public decimal CachedTaxAmount { get; set; }
        public bool? IsTaxInclusive { get; set; }
        public string PaymentMethod { get; set; }
        public string Memo { get; set; }

        // Classification
        public CategoryLinkQueryDto Category { get; set; }
        public CurrencyLinkQueryDto Currency { get; set; }
    }
}
