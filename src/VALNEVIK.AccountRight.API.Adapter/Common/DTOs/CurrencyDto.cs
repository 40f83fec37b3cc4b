/*
 * Identifies a currency by record id, UID and code, together with its global exchange rate.
 */
using System;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public class CurrencyDto 
    {
        public int RecordId { get; set; }
        public Guid Uid { get; set; }
        public string Code { get; set; }
        public decimal GlobalExchangeRate { get; set; }

    }
}
