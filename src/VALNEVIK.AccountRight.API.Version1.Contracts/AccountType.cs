namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// The account type of an account, carried as the company file's code (the number before the dash of an account id).
    /// </summary>
    public enum AccountType
    {
    }
}
