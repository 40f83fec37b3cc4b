namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of purchase a link names: a bill or a purchase order.
    /// </summary>
    public enum PurchaseType
    {
        Bill = 0,
        Order = 1,
        PurchaseOrder = Order
    }
}
