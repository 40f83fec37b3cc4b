namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The answer to an online payment method update: how many invoices it changed.
    /// </summary>
    public class InvoiceOnlinePaymentMethodUpdateResponse
    {
        public int AffectedCount { get; set; }
    }
}
