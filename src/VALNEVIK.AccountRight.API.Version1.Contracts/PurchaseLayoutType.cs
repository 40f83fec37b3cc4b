namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// The default purchase layout of a supplier, carried as the company file's code.
    /// </summary>
    public enum PurchaseLayoutType
    {
    }
}
