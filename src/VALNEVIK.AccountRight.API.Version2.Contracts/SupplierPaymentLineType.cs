namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a supplier payment line pays: a bill, a purchase order, a bill since purged, or nothing (on account). The callers
    /// name each kind in several ways.
    /// </summary>
    public enum SupplierPaymentLineType
    {
        Bill = 0,
        Purchase = Bill,
        Service = Bill,
        Order = 1,
        PurchaseOrder = Order,
        PurchaseItem = Order,
        Purged = 2,
        OnAccount = 3
    }
}
