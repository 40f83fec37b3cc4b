namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A supplier card: the contact fields, and how the company buys from and pays the supplier.
    /// </summary>
    public class Supplier : Contact
    {
        public SupplierBuyingDetails BuyingDetails { get; set; }

        public SupplierPaymentDetails PaymentDetails { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }
    }
}
