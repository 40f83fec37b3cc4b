namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a customer payment: the amount applied to one sale (an invoice or an order).
    /// </summary>
    public class CustomerPaymentLine
    {
        public CustomerPaymentLineType Type { get; set; }

        public SaleLink Sale { get; set; }

        public decimal AmountApplied { get; set; }

        public decimal? AmountAppliedForeign { get; set; }
    }
}
