namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a purchase (bill), carried as the company file's layout code.
    /// </summary>
    public enum BillLayoutType
    {
        None = 0,
        Service = 1,
        Itemised = 2,
        Item = Itemised,
        Professional = 3,
        Miscellaneous = 5,
        PreConversion = 6
    }
}
