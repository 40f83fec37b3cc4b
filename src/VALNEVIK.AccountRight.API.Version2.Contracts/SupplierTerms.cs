/*
 * Holds the same four fields as Terms plus VolumeDiscount; the two discounts are doubles and the
 * two due dates integers.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A supplier's credit terms.
    /// </summary>
    public class SupplierTerms
    {
        public TermsPaymentType PaymentIsDue { get; set; }

        public int DiscountDate { get; set; }

        public int BalanceDueDate { get; set; }

        public double DiscountForEarlyPayment { get; set; }

        public double VolumeDiscount { get; set; }
    }
}
