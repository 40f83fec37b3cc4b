namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a customer payment line pays: an invoice, an order, or an invoice since purged; a Discount line only carries a discount.
    /// </summary>
    public enum CustomerPaymentLineType
    {
        Invoice,
        Order,
        PurgedInvoice,
        Discount
    }
}
