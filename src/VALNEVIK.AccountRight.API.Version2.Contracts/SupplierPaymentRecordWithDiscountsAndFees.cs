using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A supplier payment to record, applied to bills and purchase orders with the discounts taken, and an optional finance
    /// charge the supplier made.
    /// </summary>
    public class SupplierPaymentRecordWithDiscountsAndFees : IMultiCurrencyEvent
    {
        public Guid UID { get; set; }

        public Uri URI { get; set; }

        public SupplierLink Supplier { get; set; }

        public PayFrom PayFrom { get; set; }

        public AccountLink Account { get; set; }

        public string PaymentNumber { get; set; }

        public DateTime Date { get; set; }

        public string PayeeAddress { get; set; }

        public string StatementParticulars { get; set; }

        public string StatementCode { get; set; }

        public string StatementReference { get; set; }

        public string Memo { get; set; }

        public DocumentAction DeliveryStatus { get; set; }

        public decimal FinanceCharge { get; set; }

        public decimal? FinanceChargeForeign { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public List<SupplierPaymentRecordWithDiscountsAndFeesLine> Lines { get; set; }
    }

    /// <summary>
    /// A line of a supplier payment to record, with the discount taken.
    /// </summary>
    public class SupplierPaymentRecordWithDiscountsAndFeesLine : SupplierPaymentLine
    {
        public decimal DiscountApplied { get; set; }

        public decimal? DiscountAppliedForeign { get; set; }
    }

    /// <summary>
    /// The supplier payment recording made.
    /// </summary>
    public class SupplierPaymentRecordWithDiscountsAndFeesResponse
    {
        public Guid UID { get; set; }

        public Uri URI { get; set; }
    }
}
