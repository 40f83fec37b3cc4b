using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A settlement from the online payment provider: the undeposited payments and refunds of the sales (or of the
    /// provider's transactions) it names, deposited to the bank as one amount.
    /// </summary>
    public class CustomerPaymentSettlePayments
    {
        public string SettlementId { get; set; }

        public string Description { get; set; }

        public decimal SettlementAmount { get; set; }

        public List<CustomerPaymentSettlePaymentsLine> Lines { get; set; }
    }
}
