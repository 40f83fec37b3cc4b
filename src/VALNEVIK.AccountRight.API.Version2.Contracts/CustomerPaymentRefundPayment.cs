using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A refund of the online payments of a sale now in credit, with the merchant fees the refund costs.
    /// </summary>
    public class CustomerPaymentRefundPayment
    {
        public SaleLink Sale { get; set; }

        public Guid? TransactionUID { get; set; }

        public string RefundNumber { get; set; }

        public DateTime? Date { get; set; }

        public decimal? RefundedAmount { get; set; }

        public decimal? MerchantFeesAmount { get; set; }

        public TransactionSource? RefundSource { get; set; }

        public string Memo { get; set; }
    }
}
