namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of an invoice or bill line; the Bill names (ItemLine, HeaderLine, SubtotalLine) are the same kinds.
    /// </summary>
    public enum InvoiceLineType
    {
        Transaction,
        Header,
        SubTotal,
        ItemLine = Transaction,
        HeaderLine = Header,
        SubtotalLine = SubTotal
    }
}
