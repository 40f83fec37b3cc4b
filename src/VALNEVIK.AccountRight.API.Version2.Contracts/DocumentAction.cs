namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What is to be done with a transaction's document, carried as the company file's code (1 print ... 4 email and mark); None when nothing is.
    /// </summary>
    public enum DocumentAction
    {
        None = 0,
        Print = 1,
        Email = 2,
        PrintMark = 3,
        EmailMark = 4,
        DontCreateInvoiceDocuments = None
    }
}
