namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a sold item's tax is worked out on: a price level (its index, 1 to 6), a currency value or a percentage of the
    /// total, or (as read from a file that says so) its price or cost.
    /// </summary>
    public enum CalculateSalesTaxOn
    {
        CurrencyValue = 0,
        PriceLevelA = 1,
        PriceLevelB = 2,
        PriceLevelC = 3,
        PriceLevelD = 4,
        PriceLevelE = 5,
        PriceLevelF = 6,
        PercentageOfTotal = 7,
        Price = 8,
        Cost = 9
    }
}
