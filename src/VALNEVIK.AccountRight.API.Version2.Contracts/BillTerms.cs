namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The credit terms of a bill.
    /// </summary>
    public class BillTerms
    {
        public TermsPaymentType PaymentIsDue { get; set; }

        public int DiscountDate { get; set; }

        public int BalanceDueDate { get; set; }

        public double DiscountForEarlyPayment { get; set; }
    }
}
