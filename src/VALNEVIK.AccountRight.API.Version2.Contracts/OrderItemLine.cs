namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an item order: ShipQuantity of an item from a location at UnitPrice less DiscountPercent; DiscountPercent
    /// is ActualDiscountPercent, which is null when the request gives none.
    /// </summary>
    public class OrderItemLine : OrderLine
    {
        public ItemLink Item { get; set; }

        public LocationLink Location { get; set; }

        public decimal ShipQuantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? UnitPriceForeign { get; set; }

        public decimal DiscountPercent { get => ActualDiscountPercent ?? 0; set => ActualDiscountPercent = value; }

        public decimal? ActualDiscountPercent { get; set; }
    }
}
