/*
 * Purchase order identified by record id and UID, with optional card and foreign-currency ids and
 * its outstanding balance due.
 */
using System;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public class PurchaseOrderWithBalanceDto
    {
        public int RecordId { get; set; }
        public Guid Uid { get; set; }
        public int? CardId { get; set; }
        public decimal BalanceDue { get; set; }
        public int? ForeignCurrencyId { get; set; }
    }
}
