namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a credit settlement line applies the credit to: an invoice, or an order (as a deposit on it); Unknown for a sale
    /// no longer found. The callers name each kind in several ways.
    /// </summary>
    public enum CreditSettlementLineType
    {
        Invoice = 0,
        InvoiceSale = Invoice,
        SalesInvoice = Invoice,
        CashPurchase = Invoice,
        Order = 1,
        OrderSale = Order,
        SalesOrder = Order,
        Deposits = Order,
        Item = Order,
        Unknown = 2
    }
}
