namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An e-invoicing status to record on an invoice (InvoiceUid), as reported by the e-invoicing application (APPDevKey).
    /// </summary>
    public class EInvoiceEventEntity
    {
        public string InvoiceUid { get; set; }

        public string APPDevKey { get; set; }

        public string StatusCode { get; set; }

        public string ResponseCode { get; set; }

        public string ResponseReason { get; set; }
    }
}
