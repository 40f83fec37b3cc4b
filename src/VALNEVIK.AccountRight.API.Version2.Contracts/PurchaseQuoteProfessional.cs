namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase quote of the professional layout, with the lines of a professional purchase order.
    /// </summary>
    public class PurchaseQuoteProfessional : PurchaseQuote
    {
        public PurchaseOrderProfessionalLine[] Lines { get; set; }
    }
}
