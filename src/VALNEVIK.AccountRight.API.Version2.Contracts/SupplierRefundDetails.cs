namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a supplier refunds the company: the payment method and card details.
    /// </summary>
    public class SupplierRefundDetails
    {
        public string PaymentMethod { get; set; }

        public string CardNumber { get; set; }

        public string NameOnCard { get; set; }

        public string Notes { get; set; }
    }
}
