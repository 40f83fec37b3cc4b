namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// One tax code's sales, purchases and tax in a tax code summary.
    /// </summary>
    public class TaxCodeBreakdown
    {
        public TaxCodeLink TaxCode { get; set; }

        public decimal TaxRate { get; set; }

        public decimal SalesTotal { get; set; }

        public decimal PurchasesTotal { get; set; }

        public decimal TaxCollected { get; set; }

        public decimal TaxPaid { get; set; }
    }
}
