namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The price level of a customer or a company's default, carried as the company file's level index; None (-1) for none.
    /// </summary>
    public enum PriceLevel
    {
        None = -1
    }
}
