namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A customer card: the contact fields, and how the company sells to and is paid by the customer.
    /// </summary>
    public class Customer : Contact
    {
        public CustomerSellingDetails SellingDetails { get; set; }

        public CustomerPaymentDetails PaymentDetails { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }
    }
}
