namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a sale quote, carried as the company file's layout code.
    /// </summary>
    public enum QuoteLayoutType
    {
        Service = 1,
        Itemised = 2,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5
    }
}
