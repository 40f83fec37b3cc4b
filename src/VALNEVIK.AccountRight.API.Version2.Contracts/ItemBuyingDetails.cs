namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a bought item is bought: its unit, tax code, costs and restocking.
    /// </summary>
    public class ItemBuyingDetails
    {
        public string BuyingUnitOfMeasure { get; set; }

        public double? ItemsPerBuyingUnit { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public decimal LastPurchasePrice { get; set; }

        public decimal StandardCost { get; set; }

        public bool? StandardCostTaxInclusive { get; set; }

        public RestockingInformation RestockingInformation { get; set; }
    }
}
