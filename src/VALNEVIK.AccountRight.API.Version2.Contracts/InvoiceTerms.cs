using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The credit terms of an invoice.
    /// </summary>
    public class InvoiceTerms
    {
        public TermsPaymentType PaymentIsDue { get; set; }

        public int DiscountDate { get; set; }

        public int BalanceDueDate { get; set; }

        public double DiscountForEarlyPayment { get; set; }

        public double MonthlyChargeForLatePayment { get; set; }

        public DateTime? DueDate { get; set; }
    }
}
