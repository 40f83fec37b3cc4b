namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The type of an account within its classification (bank, accounts receivable, ...), carried as the company file's sub type code; NotSet when a request gives none.
    /// </summary>
    public enum AccountType
    {
        NotSet = 0
    }
}
