/*
 * Groups a supplier's purchasing settings as settable properties: purchase layout and printed
 * form, expense account, tax codes, terms, and a nested credit summary. PurchaseOrderDelivery is
 * the only nullable value type here, so it alone can be left unset rather than defaulting.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How the company buys from a supplier: layout, accounts, tax codes, terms and credit.
    /// </summary>
    public class SupplierBuyingDetails
    {
        public PurchaseLayoutType PurchaseLayout { get; set; }

        public string PrintedForm { get; set; }

        public DocumentAction? PurchaseOrderDelivery { get; set; }

        public AccountLink ExpenseAccount { get; set; }

        public string PaymentMemo { get; set; }

        public string PurchaseComment { get; set; }

        public decimal SupplierBillingRate { get; set; }

        public string ShippingMethod { get; set; }

        public bool IsReportable { get; set; }

        public decimal CostPerHour { get; set; }

        /// <summary>
        /// Limit, Available and PastDue are separate values on SupplierCredit. None of them is
        /// derived from the others here.
        /// </summary>
        public SupplierCredit Credit { get; set; }

        public string ABN { get; set; }

        public string ABNBranch { get; set; }

        public string TaxIdNumber { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public bool UseSupplierTaxCode { get; set; }

        public SupplierTerms Terms { get; set; }
    }
}
