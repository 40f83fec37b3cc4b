namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a sale quote: a transaction line, a header or a subtotal.
    /// </summary>
    public class QuoteLine : LineRowVersion, IQuoteLineBase
    {
        public QuoteLineType Type { get; set; }

        public string Description { get; set; }

        public decimal Total { get; set; }

        public JobLink Job { get; set; }

        public TaxCodeLink TaxCode { get; set; }
    }
}
