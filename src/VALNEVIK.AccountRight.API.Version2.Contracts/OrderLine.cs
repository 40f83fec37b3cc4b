namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an order (a sale or a purchase order): a transaction line, a header or a subtotal.
    /// </summary>
    public class OrderLine : LineRowVersion, IOrderLineBase
    {
        public OrderLineType Type { get; set; }

        public string Description { get; set; }

        public decimal Total { get; set; }

        public decimal? TotalForeign { get; set; }

        public JobLink Job { get; set; }

        public TaxCodeLink TaxCode { get; set; }
    }
}
