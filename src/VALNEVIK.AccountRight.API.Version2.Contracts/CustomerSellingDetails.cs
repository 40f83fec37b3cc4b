namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How the company sells to a customer: layout, accounts, tax codes, terms and credit.
    /// </summary>
    public class CustomerSellingDetails
    {
        private InvoiceLayoutType _saleLayout;

        public InvoiceLayoutType SaleLayout
        {
            get { return _saleLayout; }
            set { _saleLayout = value; HasSaleLayout = true; }
        }

        /// <summary>
        /// Whether a sale layout was given (a request may leave it out).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasSaleLayout { get; private set; }

        public string PrintedForm { get; set; }

        public DocumentAction? InvoiceDelivery { get; set; }

        public string ItemPriceLevel { get; set; }

        public AccountLink IncomeAccount { get; set; }

        public string ReceiptMemo { get; set; }

        public EmployeeLink SalesPerson { get; set; }

        public string SaleComment { get; set; }

        public string ShippingMethod { get; set; }

        public decimal HourlyBillingRate { get; set; }

        public string ABN { get; set; }

        public string ABNBranch { get; set; }

        public string TaxIdNumber { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public bool UseCustomerTaxCode { get; set; }

        public CustomerTerms Terms { get; set; }

        public CustomerCredit Credit { get; set; }

        public string Memo { get; set; }
    }
}
