namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of an invoice or bill line; ItemLine, Regular and Standard name a transaction line, HeaderLine a header, Subtotal and SubtotalLine a subtotal; Unknown is a line of another kind.
    /// </summary>
    public enum InvoiceLineType
    {
        Transaction,
        Header,
        SubTotal,
        Total,
        Product,
        Service,
        Unknown = -1,
        ItemLine = Transaction,
        HeaderLine = Header,
        SubtotalLine = SubTotal,
        Subtotal = SubTotal,
        Regular = Transaction,
        Standard = Transaction
    }
}
