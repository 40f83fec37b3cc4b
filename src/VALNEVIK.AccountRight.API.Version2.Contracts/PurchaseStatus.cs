namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// Whether a purchase is still owed (Open), paid (Closed) or overpaid (Debit).
    /// </summary>
    public enum PurchaseStatus
    {
        Open,
        Closed,
        Debit
    }
}
