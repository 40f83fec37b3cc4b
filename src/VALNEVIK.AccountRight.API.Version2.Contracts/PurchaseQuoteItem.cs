namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase quote of the item layout, with the lines of an item purchase order.
    /// </summary>
    public class PurchaseQuoteItem : PurchaseQuote
    {
        public string ShippingMethod { get; set; }

        public PurchaseOrderItemLine[] Lines { get; set; }
    }
}
