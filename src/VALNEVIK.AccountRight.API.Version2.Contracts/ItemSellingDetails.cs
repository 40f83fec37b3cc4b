namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a sold item is sold: its base price, unit, tax code and (Australia) what its tax is worked out on.
    /// </summary>
    public class ItemSellingDetails
    {
        public decimal BaseSellingPrice { get; set; }

        public string SellingUnitOfMeasure { get; set; }

        public double? ItemsPerSellingUnit { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public bool IsTaxInclusive { get; set; }

        public CalculateSalesTaxOn? CalculateSalesTaxOn { get; set; }

        public string PriceMatrixURI { get; set; }

        public ComplianceRegion ComplianceRegion { get; set; }
    }
}
