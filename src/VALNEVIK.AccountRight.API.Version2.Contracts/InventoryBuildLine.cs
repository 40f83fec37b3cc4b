namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an inventory build: Quantity of the item at UnitCost, Amount in all; Account is the item's asset account.
    /// </summary>
    public class InventoryBuildLine : LineRowVersion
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
