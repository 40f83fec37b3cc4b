namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a purchase, carried as the company file's layout code.
    /// </summary>
    public enum PurchaseLayoutType
    {
        Service = 1,
        Itemised = 2,
        ItemsForStockAndFreight = Itemised,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5
    }
}
