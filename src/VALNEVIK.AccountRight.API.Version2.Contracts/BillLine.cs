namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a bill: an item line, a header or a subtotal; a foreign bill's lines carry its exchange rate.
    /// </summary>
    public class BillLine : LineRowVersion
    {
        /// <summary>
        /// Item, header or subtotal; all three share this class.
        /// </summary>
        public InvoiceLineType Type { get; set; }

        public string Description { get; set; }

        public decimal Total { get; set; }

        public decimal? TotalForeign { get; set; }

        public JobLink Job { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        /// <summary>
        /// The foreign bill's exchange rate, carried on each of its lines.
        /// </summary>
        public decimal? CurrencyExchangeRate { get; set; }

        public bool IsForeignBill { get; set; }
    }
}
