namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The status of a purchase (bill), carried as the company file's code.
    /// </summary>
    public enum PurchaseStatus
    {

    }
}
