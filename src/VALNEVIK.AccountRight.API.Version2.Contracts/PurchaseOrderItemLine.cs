namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an item purchase order: a quantity of an item to be received at a location.
    /// </summary>
    public class PurchaseOrderItemLine : OrderLine
    {
        public ItemLink Item { get; set; }

        public LocationLink Location { get; set; }

        public decimal BillQuantity { get; set; }

        public decimal ReceivedQuantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? UnitPriceForeign { get; set; }

        public decimal DiscountPercent { get => ActualDiscountPercent ?? 0; set => ActualDiscountPercent = value; }

        public decimal? ActualDiscountPercent { get; set; }
    }
}
