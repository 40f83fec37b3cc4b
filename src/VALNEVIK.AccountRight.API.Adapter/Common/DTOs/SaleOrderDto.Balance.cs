/*
 * Adds the sale order's card, foreign currency and balance due to the DTO.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public partial class SaleOrderDto
    {
        public int? CardId { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal BalanceDue { get; set; }
    }
}
