namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a sale order, carried as the company file's layout code.
    /// </summary>
    public enum OrderLayoutType
    {
        NotSpecified = 0,
        Service = 1,
        Itemised = 2,
        Item = Itemised,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5
    }
}
