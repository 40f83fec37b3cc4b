using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What refunding a customer's payment created: the refund, and the spend and receive money transactions that reverse
    /// the payment's merchant fees and surcharges.
    /// </summary>
    public class CustomerPaymentRefundPaymentResponse
    {
        public CreditRefundLink PayRefund { get; set; }

        public IEnumerable<MerchantFeesLink> SpendMoney { get; set; }

        public IEnumerable<ReceiveMoneyTxnLink> ReceiveMoney { get; set; }
    }
}
