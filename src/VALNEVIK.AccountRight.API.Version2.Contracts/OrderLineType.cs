namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of an order line (a sale or a purchase order): a transaction line (which each layout names as its own: Item, Service, Professional,
    /// Miscellaneous), a header or a subtotal; None is a line of no known kind.
    /// </summary>
    public enum OrderLineType
    {
        None,
        Transaction,
        Header,
        SubTotal,
        Item = Transaction,
        Service = Transaction,
        Professional = Transaction,
        ProfessionalLine = Transaction,
        Miscellaneous = Transaction,
        OriginalProduct = Transaction,
        Subtotal = SubTotal
    }
}
