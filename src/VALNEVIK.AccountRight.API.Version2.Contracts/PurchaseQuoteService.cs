namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase quote of the service layout, with the lines of a service purchase order.
    /// </summary>
    public class PurchaseQuoteService : PurchaseQuote
    {
        public string ShippingMethod { get; set; }

        public PurchaseOrderServiceLine[] Lines { get; set; }
    }
}
