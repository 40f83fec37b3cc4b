/*
 * Carries one credit refund record between the data layer and the version 2 adapter, including its
 * linked invoice, contact link and currency.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CreditRefundDto
    {
        public int RecordID { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Address { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public string Memo { get; set; }
        public bool ChequePrinted { get; set; }
        public int DeliveryIntention { get; set; }
        public int AccountID { get; set; }
        /// <summary>
        /// Nullable, so a refund may carry no invoice UID.
        /// </summary>
        public Guid? InvoiceUID { get; set; }
        public string InvoiceNumber { get; set; }
        public CardLinkDto ContactLinkDto { get; set; }
        /// <summary>
        /// Nullable; this DTO does not define what a missing currency id means.
        /// </summary>
        public int? CurrencyId { get; set; }
    }
}
