namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The classification of an account (asset, liability, ...), carried as the company file's account type code (the digit before the dash of its display id).
    /// </summary>
    public enum Classification
    {
        Asset = 1,
        Liability = 2,
        Equity = 3
    }
}
