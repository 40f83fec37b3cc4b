namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of record a custom list is for (customers, suppliers, items, ...), carried as the company file's code.
    /// </summary>
    public enum CustomListsType
    {

    }
}
