/*
 * Minimal projection of a business event: record id and UID, optional card and foreign-currency
 * ids, event id, tax-inclusive amount and the balance still due.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public class BusinessEventDto
    {
        public int RecordId { get; set; }
        public System.Guid Uid { get; set; }
        public int? CardId { get; set; }
        public string EventId { get; set; }
        public decimal TaxInclusiveAmount { get; set; }
        public decimal BalanceDue { get; set; }
        public int? ForeignCurrencyId { get; set; }
    }
}
