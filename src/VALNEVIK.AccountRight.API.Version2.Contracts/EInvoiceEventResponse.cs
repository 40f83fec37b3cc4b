namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The answer to an e-invoicing status once it is recorded.
    /// </summary>
    public class EInvoiceEventResponse
    {
        public string Message { get; set; }
    }
}
