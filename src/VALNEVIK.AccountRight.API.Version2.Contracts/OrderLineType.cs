namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The type of a line of an order: a transaction line of the layout (a service line is read as an item line, and a
    /// professional line is the order's original product line), a header or a subtotal.
    /// </summary>
    public enum OrderLineType
    {
        None,
        Item,
        Professional,
        Miscellaneous,
        Header,
        Subtotal,
        Service = Item,
        OriginalProduct = Professional
    }
}
