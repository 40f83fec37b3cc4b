using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A request to set the online payment method of the invoices up to a cutoff date.
    /// </summary>
    public class InvoiceOnlinePaymentMethodUpdate
    {
        public OnlinePaymentOption OnlinePaymentMethod { get; set; }

        public DateTime CutoffDate { get; set; }
    }
}
