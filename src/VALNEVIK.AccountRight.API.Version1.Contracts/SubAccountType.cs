namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// The sub type of an account, carried as the company file's code.
    /// </summary>
    public enum SubAccountType
    {
    }
}
