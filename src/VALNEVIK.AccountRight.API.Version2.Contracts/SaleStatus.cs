namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The status of a sale (invoice) by its balance due: none left, some left, or overpaid.
    /// </summary>
    public enum SaleStatus
    {
        Open,
        Closed,
        Credit
    }
}
