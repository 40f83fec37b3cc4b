using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an item invoice: an item line (Item, ShipQuantity) or, as HybridType says, a service line (Account, UnitCount).
    /// </summary>
    public class InvoiceItemLine : InvoiceLine, ICalculateAPIServiceLineFXModel
    {
        public HybridType HybridType { get; set; }

        public ItemLink Item { get; set; }

        public LocationLink Location { get; set; }

        public AccountLink Account { get; set; }

        public bool AccountSupplied { get; set; }

        public decimal ShipQuantity { get; set; }

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? UnitPriceForeign { get; set; }

        public decimal? APIUnitPrice { get; set; }

        public decimal DiscountPercent { get; set; }

        public decimal? ActualDiscountPercent { get; set; }

        public decimal? APIDiscountPercent { get; set; }

        public decimal CostOfGoodsSold { get; set; }
    }
}
