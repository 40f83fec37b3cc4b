/*
 * Customer card: Contact's fields plus sales settings such as credit limit, hold status, default
 * income account, tax codes, terms, salesperson and sale layout.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class Customer : Contact
    {
        public string ABN { get; set; }

        public string ABNBranch { get; set; }

        public string TaxIdNumber { get; set; }

        public string PriceLevelId { get; set; }

        public decimal CreditLimit { get; set; }

        public bool OnHold { get; set; }

        public decimal VolumeDiscount { get; set; }

        public string IncomeAccountId { get; set; }

        public bool UseCustomerTaxCode { get; set; }

        /// <summary>
        /// Holds a tax code id, which is the code itself, such as "GST".
        /// </summary>
        public string TaxCodeId { get; set; }

        public string FreightTaxCodeId { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// Despite its name this holds an InvoiceLayoutType value, not a string id like the other
        /// ...Id properties.
        /// </summary>
        public InvoiceLayoutType SaleLayoutId { get; set; }

        public decimal HourlyBillingRate { get; set; }

        public string PrintedForm { get; set; }

        public string SaleComment { get; set; }

        public string ShippingMethod { get; set; }

        public string TermsId { get; set; }

        public string SalesPersonId { get; set; }
    }
}
