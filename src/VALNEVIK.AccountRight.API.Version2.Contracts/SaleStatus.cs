namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The status of a sale (invoice), carried as the company file's code.
    /// </summary>
    public enum SaleStatus
    {

    }
}
