namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// Credit terms as a transaction states them: when payment is due, the days for the early payment discount and for the
    /// balance, and the discount's percentage.
    /// </summary>
    public class Terms
    {
        public TermsPaymentType PaymentIsDue { get; set; }

        public int DiscountDate { get; set; }

        public int BalanceDueDate { get; set; }

        public double DiscountForEarlyPayment { get; set; }
    }
}
