using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale whose payments a settlement deposits, or the provider's transaction (TransactionUID) they were made with.
    /// </summary>
    public class CustomerPaymentSettlePaymentsLine
    {
        public CustomerPaymentLineType Type { get; set; }

        public SaleLink Sale { get; set; }

        public Guid TransactionUID { get; set; }
    }
}
