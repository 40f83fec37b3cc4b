namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a debit settlement line applies the debit to: a bill (a purchase; a debit note is a bill in debit) or a purchase
    /// order; Discount and None for lines that apply to neither. The callers name each kind in several ways.
    /// </summary>
    public enum DebitSettlementLineType
    {
        Bill = 0,
        DebitNote = Bill,
        PurchasedItem = Bill,
        Order = 1,
        PurchaseOrder = Order,
        Discount = 2,
        None = 3
    }
}
