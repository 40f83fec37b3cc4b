namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// The default sale layout of a customer, carried as the company file's code.
    /// </summary>
    public enum InvoiceLayoutType
    {
    }
}
