/*
 * Supplier card: Contact's fields plus purchase settings such as credit limit, default expense
 * account, tax codes, purchase layout and the IsReportable flag.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class Supplier : Contact
    {
        public string ABN { get; set; }

        public string ABNBranch { get; set; }

        public string TaxIdNumber { get; set; }

        public decimal CreditLimit { get; set; }

        public decimal VolumeDiscount { get; set; }

        public string ExpenseAccountId { get; set; }

        public bool UseSupplierTaxCode { get; set; }

        public string TaxCodeId { get; set; }

        public string FreightTaxCodeId { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// Holds a PurchaseLayoutType value, not a string id like the other ...Id properties.
        /// </summary>
        public PurchaseLayoutType PurchaseLayoutId { get; set; }

        public decimal HourlyBillingRate { get; set; }

        public string PrintedForm { get; set; }

        public string PurchaseComment { get; set; }

        public string ShippingMethod { get; set; }

        public bool IsReportable { get; set; }
    }
}
