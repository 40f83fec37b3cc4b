namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an item bill: a quantity of an item received at a location, or an amount to an account.
    /// </summary>
    public class BillItemLine : BillLine
    {
        public ItemLink Item { get; set; }

        public LocationLink Location { get; set; }

        public AccountLink Account { get; set; }

        public decimal BillQuantity { get; set; }

        public decimal ReceivedQuantity { get; set; }

        public decimal BackorderQuantity { get; set; }

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? UnitPriceForeign { get; set; }

        public decimal DiscountPercent { get => ActualDiscountPercent ?? 0; set => ActualDiscountPercent = value; }

        public decimal? ActualDiscountPercent { get; set; }
    }
}
