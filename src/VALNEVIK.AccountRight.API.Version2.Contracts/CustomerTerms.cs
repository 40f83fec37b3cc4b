/*
 * Holds a customer's credit terms: when payment falls due, two day settings, and three rates.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A customer's credit terms.
    /// </summary>
    public class CustomerTerms
    {
        public TermsPaymentType PaymentIsDue { get; set; }

        public int DiscountDate { get; set; }

        public int BalanceDueDate { get; set; }

        /// <summary>
        /// These rates are doubles, not decimals like the money fields.
        /// </summary>
        public double DiscountForEarlyPayment { get; set; }

        public double MonthlyChargeForLatePayment { get; set; }

        public double VolumeDiscount { get; set; }
    }
}
