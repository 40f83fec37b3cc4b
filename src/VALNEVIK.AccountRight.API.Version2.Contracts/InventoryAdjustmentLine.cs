namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an inventory adjustment: Quantity of the item (negative to take it out) at UnitCost, Amount in all,
    /// against Account.
    /// </summary>
    public class InventoryAdjustmentLine : LineRowVersion
    {
        public decimal Quantity { get; set; }

        public decimal? UnitCost { get; set; }

        public decimal? Amount { get; set; }

        public ItemLink Item { get; set; }

        public AccountLink Account { get; set; }

        public JobLink Job { get; set; }

        public string Memo { get; set; }

        public LocationLink Location { get; set; }
    }
}
