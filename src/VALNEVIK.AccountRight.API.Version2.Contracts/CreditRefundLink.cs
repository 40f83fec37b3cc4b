using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a credit refund.
    /// </summary>
    public class CreditRefundLink
    {
        public Guid UID { get; set; }

        public string RefundNumber { get; set; }
    }
}
