using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a customer payment.
    /// </summary>
    public class CustomerPaymentLink
    {
        public Guid UID { get; set; }

        public string ReceiptNumber { get; set; }
    }
}
