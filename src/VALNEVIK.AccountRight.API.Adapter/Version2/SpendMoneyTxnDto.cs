/*
 * Flat data holder for one spend-money transaction header. It holds ids and the change counter,
 * the cached amount and tax totals, cheque details, the paying account, the linked contact, bank
 * statement fields, the tax-inclusive flag, the memo, the category and the currency.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class SpendMoneyTxnDto
    {
        public int RecordID { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public decimal CachedAmount { get; set; }
        public decimal CachedTaxAmount { get; set; }
        public string ChequeNumber { get; set; }
        public bool ChequePrinted { get; set; }
        public DateTime Date { get; set; }
        public int DeliveryStatus { get; set; }
        public int AccountId { get; set; }
        public CardLinkDto ContactLinkDto { get; set; }
        public string Address { get; set; }
        public string StatementParticulars { get; set; }
        public string StatementCode { get; set; }
        public string StatementReference { get; set; }
        /// <summary>
        /// Nullable, so an unset tax-inclusive flag stays distinct from false.
        /// </summary>
        public bool? IsTaxInclusive { get; set; }
        public string Memo { get; set; }
        public CategoryLinkQueryDto Category { get; set; }
        public CurrencyLinkQueryDto Currency { get; set; }
    }
}
