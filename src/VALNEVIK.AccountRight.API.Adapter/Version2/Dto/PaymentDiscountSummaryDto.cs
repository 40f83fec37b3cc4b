/*
 * Summarises a sale for payment and discount purposes, holding its terms, totals, paid amounts and
 * optional foreign-currency figures. The balance and discount values are computed on each read
 * from the stored fields.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    public class PaymentDiscountSummaryDto
    {
        public Guid UID { get; set; }

        public TermsPaymentType TermType { get; set; }
        public int TermDiscountDays { get; set; }

        public DateTime DateOccurred { get; set; }

        public int? ForeignCurrencyId { get; set; }
        public decimal? CurrencyExchangeRate { get; set; }

        public decimal TotalAmount { get; set; }
        public decimal? CachedAmountForeign { get; set; }
        public decimal? CachedTaxAmountForeign { get; set; }

        public decimal DiscountRate { get; set; }

        public decimal MonthlyChargeRate { get; set; }
        public int NumberOfDaysForBalanceDue { get; set; }

        public decimal PaidAmount { get; set; }
        public decimal? PaidAmountForeign { get; set; }

        public decimal BalanceDue => this.TotalAmount - this.PaidAmount;
        /// <summary>
        /// Uses lifted nullable arithmetic, so the result is null if any of the three foreign
        /// values is null. For example, 100 + 10 − 30 gives 80.
        /// </summary>
        public decimal? BalanceDueForeign => (this.CachedAmountForeign + this.CachedTaxAmountForeign) - this.PaidAmountForeign;

        public decimal DiscountAmount => DiscountCalculator.Calculate(this.TotalAmount, this.DiscountRate);
        /// <summary>
        /// When either cached foreign amount is null, the sum falls back to 0 before the discount
        /// is calculated, whereas BalanceDueForeign stays null in that case.
        /// </summary>
        public decimal? DiscountAmountForeign => DiscountCalculator.Calculate((this.CachedAmountForeign + this.CachedTaxAmountForeign) ?? 0, this.DiscountRate);
    }
}
