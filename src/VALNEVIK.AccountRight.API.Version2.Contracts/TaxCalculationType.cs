namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// Whether a transaction's amounts include tax.
    /// </summary>
    public enum TaxCalculationType
    {
        TaxExclusive,
        TaxInclusive
    }
}
