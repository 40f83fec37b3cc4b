namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a customer payment to record, with the discount given and the surcharge and merchant fees of an online payment.
    /// </summary>
    public class CustomerPaymentRecordWithDiscountsAndFeesLine : CustomerPaymentLine
    {
        public decimal DiscountApplied { get; set; }

        public decimal? DiscountAppliedForeign { get; set; }

        public decimal SurchargeAmount { get; set; }

        public decimal? MerchantFeesAmount { get; set; }
    }
}
