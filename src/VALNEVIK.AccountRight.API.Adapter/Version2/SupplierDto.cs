/*
 * Flat projection of a supplier card row: it adds buying, tax, terms and payment fields to the
 * shared contact fields. SupplierRepositoryQueryHelperEx.MapEntity reads it to build a Supplier
 * entity's buying and payment details.
 */
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SupplierDto : ContactDto
    {
        public string ABN { get; set; }
        public string ABNBranch { get; set; }
        public decimal? CostPerHour { get; set; }
        public decimal CreditLimit { get; set; }
        /// <summary>
        /// A null value is looked up as key 0 in the account dictionary by MapEntity.
        /// </summary>
        public int? ExpenseAccountId { get; set; }
        public int? FreightTaxCodeId { get; set; }
        public bool? IsReportable { get; set; }
        public string PaymentMemo { get; set; }
        public string PrintedForm { get; set; }
        public string PurchaseComment { get; set; }
        /// <summary>
        /// MapEntity casts this straight to PurchaseLayoutType without checking the value.
        /// </summary>
        public int PurchaseLayout { get; set; }
        public int PurchaseOrderDelivery { get; set; }
        public string ShippingMethod { get; set; }
        public decimal SupplierBillingRate { get; set; }
        public int? TaxCodeId { get; set; }
        public string TaxIdNumber { get; set; }
        public bool UseSupplierTaxCode { get; set; }
        /// <summary>
        /// MapEntity reads members of Terms and PaymentDetails directly, so both are expected to be
        /// set.
        /// </summary>
        public SupplierTermsDto Terms { get; set; }
        public SupplierPaymentDetailsDto PaymentDetails { get; set; }
    }
}
