namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of a sale quote line: a transaction line (which each layout names as its own: Item, Service, Professional,
    /// Miscellaneous, TimeBilling), a header or a subtotal; None is a line of no known kind.
    /// </summary>
    public enum QuoteLineType
    {
        None,
        Transaction,
        Header,
        Subtotal,
        Item = Transaction,
        Service = Transaction,
        Professional = Transaction,
        Miscellaneous = Transaction,
        TimeBilling = Transaction,
        SubTotal = Subtotal
    }
}
