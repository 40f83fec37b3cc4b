namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How the money of a payment was moved: entered by hand, or bundled with others.
    /// </summary>
    public enum TransactionSource
    {
        Manual,
        Bundled
    }
}
