using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The credit terms of an invoice, with the early payment discount and late payment finance charge they give today.
    /// </summary>
    public class InvoiceTerms : Terms
    {
        public double MonthlyChargeForLatePayment { get; set; }

        public DateTime? DiscountExpiryDate { get; set; }

        public decimal Discount { get; set; }

        public decimal? DiscountForeign { get; set; }

        public DateTime? DueDate { get; set; }

        public decimal FinanceCharge { get; set; }

        public decimal? FinanceChargeForeign { get; set; }
    }
}
